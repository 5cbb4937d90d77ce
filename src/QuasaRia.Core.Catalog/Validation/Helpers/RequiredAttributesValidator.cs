/*
 * Checks that an element has a non-blank value for each listed attribute. It adds one error per
 * missing attribute, using the element type and name the caller supplies, and keeps checking after
 * the first miss. An empty list always passes.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using QuasaRia.Core.Contracts;

namespace QuasaRia.Core.Catalog.Validation.Helpers
{
    internal class RequiredAttributesValidator
    {
        public static bool ValidateRequiredAttributes(IEnumerable<string> requiredAttributeNames
            , XElement element
            , CatalogXmlValidator catalogValidator
            , string elementType
            , string elementName)
        {
            Contract.RequiresNotNull(requiredAttributeNames, nameof(requiredAttributeNames));
            Contract.RequiresNotNull(element, nameof(element));
            Contract.RequiresNotNull(catalogValidator, nameof(catalogValidator));

            bool result = true;

            foreach (string requiredAttributeName in requiredAttributeNames)
            {
                // An absent attribute becomes null through ?., and whitespace-only text also
                // counts as missing. For example, table="  " is reported the same as no table
                // attribute at all.
                if (string.IsNullOrWhiteSpace(element.Attribute(requiredAttributeName)?.Value))
                {
                    catalogValidator.AddValidationMessage(QuasaRia.Core.Validation.ValidationLevel.Error, $"The required attribute '{requiredAttributeName}' is missing on the {elementType} named '{elementName}'.");
                    result = false;
                }
            }

            return result;
        }
    }
}
