/*
 * Passes only for an ICollection with at least one element. A null value or a value that is not a
 * collection throws instead of failing.
 */
using System.Collections;
using System.ComponentModel.DataAnnotations;

namespace QuasaRia.Core.Validation.Attributes.Collections
{
    public sealed class RequireOneElementAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            return ((ICollection)value).Count > 0;
        }
    }
}
