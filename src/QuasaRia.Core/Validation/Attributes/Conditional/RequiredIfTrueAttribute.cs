using System.ComponentModel.DataAnnotations;

namespace QuasaRia.Core.Validation.Attributes.Conditional
{
    /// <summary>
    /// This validation attribute can be used when we want to make a property not null or not empty, if only another property is true.
    /// </summary>
    public class RequiredIfTrueAttribute : RequiredAttribute
    {
        private string PropertyName { get; set; }

        public RequiredIfTrueAttribute(string propertyName)
        {
            PropertyName = propertyName;
        }

        /// <summary>
        /// The check applies only when the named property's string form parses as "true", in any
        /// case. False, null or unparsable values always pass.
        /// </summary>
        protected override ValidationResult IsValid(object value, ValidationContext context)
        {
            object instance = context.ObjectInstance;
            // PropertyName must name a public instance property of the validated object.
            var prop = instance.GetType().GetProperty(PropertyName);
            var val = prop.GetValue(instance)?.ToString();

            bool.TryParse(val, out var boolClause);
            if (boolClause)
            {
                // Whitespace-only values count as missing.
                if (string.IsNullOrWhiteSpace(value?.ToString()))
                {
                    return new ValidationResult(ErrorMessage);
                }
            }

            return ValidationResult.Success;
        }        
    }
}
