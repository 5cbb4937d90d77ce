/*
 * Checks a variable's values in stages, each only if the previous one passed: at least one value,
 * unique names, at most one default, and then each value on its own. A variable with no values, or
 * with more than one default, gets a message here.
 */
namespace QuasaRia.Core.Catalog.Validation.Variables
{
    using System.Linq;
    using System.Xml.Linq;
    using Core.Contracts;
    using Core.Validation;
    using Helpers;

    internal class VariableValueCollectionValidator
    {
        public bool Validate(CatalogXmlValidator catalogValidator, XElement variableElement)
        {
            Contract.RequiresNotNull(catalogValidator, nameof(catalogValidator));
            Contract.RequiresNotNull(variableElement, nameof(variableElement));

            var variableValueElements = catalogValidator.CatalogNavigator.Variables.VariableValues(variableElement);
            bool isValid = variableValueElements.Any();

            if (isValid)
            {
                isValid = NamedElementValidator.ValidateNoDuplicateNames(catalogValidator, variableValueElements);

                if (isValid)
                {
                    // The comparison is exact against bool.TrueString ("True"). Two values with
                    // isDefault="True" count 2 and fail; one "True" and one "true" count 1 and
                    // pass.
                    var defaultVariableValue = variableValueElements
                        .Count(v => bool.TrueString == v.Attribute("isDefault")?.Value);

                    isValid = defaultVariableValue <= 1;

                    if (isValid)
                    {
                        // Every value is checked even after an earlier one fails, so all problems
                        // are reported.
                        foreach (var variableValueElement in variableValueElements)
                        {
                            isValid = new VariableValueValidator().Validate(catalogValidator, variableValueElement) && isValid;
                        }
                    }
                    else
                    {
                        string variableName = variableElement.NameAttributeValue();
                        string message = $"More than one variable value in variable {variableName} is marked as the default variable value. Only one variable value is allowed to be marked as the default.";
                        catalogValidator.AddValidationMessage(ValidationLevel.Error, message);
                    }
                }
            }
            else
            {
                var variableName = variableElement.NameAttributeValue();
                string message = $"There are no variable values for the variable {variableName}.";
                catalogValidator.AddValidationMessage(ValidationLevel.Error, message);
            }

            return isValid;
        }
    }
}
