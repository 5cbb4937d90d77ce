/*
 * Passes when the DateTime is later than the current UTC time. DateTime comparison ignores Kind,
 * so a local time is compared as if it were UTC.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace QuasaRia.Core.Validation.Attributes.Dates
{
    public class DateInFutureAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            var dateToCheck = (DateTime)value;

            return dateToCheck > DateTime.UtcNow;
        }
    }
}
