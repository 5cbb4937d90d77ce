using System;
using System.ComponentModel.DataAnnotations;

namespace QuasaRia.Core.Validation.Attributes.Guids
{
    public sealed class NonEmptyGuidRequiredAttribute : ValidationAttribute
    {
        /// <summary>
        /// Used for string guids also
        /// </summary>
        /// <param name="value">Guid</param>
        /// <returns>True if Guid is valid and not empty</returns>
        public override bool IsValid(object value)
        {
            return IsValidAndNotEmpty(value);
        }

        /// <summary>
        /// Used for string guids also
        /// </summary>
        /// <param name="value">Guid</param>
        /// <returns>True if Guid is valid and not empty</returns>
        public static bool IsValidAndNotEmpty(object value)
        {
            // Null, other types, unparsable strings and Guid.Empty are all invalid; for example,
            // "not-a-guid" fails.
            bool isValid = false;

            if (value != null)
            {
                if (value is Guid)
                {
                    isValid = !((Guid)value).Equals(Guid.Empty);
                }
                else if (value is string)
                {
                    // The string must parse as a Guid and must not be Guid.Empty.
                    if (Guid.TryParse(value.ToString(), out var result))
                    {
                        isValid = result != Guid.Empty;
                    }
                }
            }

            return isValid;
        }
    }
}
