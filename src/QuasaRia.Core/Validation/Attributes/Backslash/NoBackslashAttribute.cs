/*
 * Passes when a string has no backslash, e.g. "a\b" fails. Null and empty strings pass, and a
 * value that is not a string throws at the cast.
 */
using System.ComponentModel.DataAnnotations;

namespace QuasaRia.Core.Validation.Attributes.Backslash
{
    public sealed class NoBackslashAttribute : ValidationAttribute
    {
        private const string searchChar = "\\";

        public override bool IsValid(object value)
        {
            var str = (string)value;
            bool isValid = true;
            if (!string.IsNullOrEmpty(str) && str.Contains(searchChar))
            {
                isValid = false;
            }

            return isValid;
        }

    }
}
