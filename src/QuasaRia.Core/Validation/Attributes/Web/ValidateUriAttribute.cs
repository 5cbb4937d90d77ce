/*
 * Passes only for a string that Uri.IsWellFormedUriString accepts as an absolute URI. Null, values
 * that are not strings, and relative paths such as "/home" all fail.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace QuasaRia.Core.Validation.Attributes.Web
{
    public sealed class ValidateUriAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            bool isValidUri = false;

            if (value is string uriAsString)
            {
                isValidUri = Uri.IsWellFormedUriString(uriAsString, UriKind.Absolute);
            }

            return isValidUri;
        }
    }
}
