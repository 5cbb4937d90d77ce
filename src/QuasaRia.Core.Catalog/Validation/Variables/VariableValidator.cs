/*
 * Checks one variable with the base checks and caption, allowMultipleSelectedValues, controlType
 * and dataType required. Only if those pass are its values checked, and their result replaces the
 * earlier true.
 */
namespace QuasaRia.Core.Catalog.Validation.Variables
{
    using System.Xml.Linq;
    using Helpers;

    internal class VariableValidator : NamedElementValidator
    {
        public VariableValidator()
        {
            this.requiredAttributes = new string[]
            {
                "caption",
                "allowMultipleSelectedValues",
                "controlType",
                "dataType"
            };
        }

        public override bool Validate(CatalogXmlValidator catalogValidator, XElement variableElement)
        {
            bool isValid = base.Validate(catalogValidator, variableElement);

            if (isValid)
            {
                isValid = new VariableValueCollectionValidator().Validate(catalogValidator, variableElement);
            }

            return isValid;
        }
    }
}
