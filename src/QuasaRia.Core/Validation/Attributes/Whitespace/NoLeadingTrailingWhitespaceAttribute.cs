/*
 * Passes when trimming does not shorten the string, e.g. " a" fails. Null passes because both
 * sides are null.
 */
using System.ComponentModel.DataAnnotations;

namespace QuasaRia.Core.Validation.Attributes.Whitespace
{
    public sealed class NoLeadingTrailingWhitespaceAttribute : ValidationAttribute
    {

        public override bool IsValid(object value)
        {
            var str = (string)value;
            return str?.Trim().Length == str?.Length;
        }
    }
}
