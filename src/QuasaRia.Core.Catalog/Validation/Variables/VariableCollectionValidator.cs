/*
 * Checks a cube's variables: names must be unique, and every variable is validated even after the
 * duplicate check or an earlier variable fails.
 */
namespace QuasaRia.Core.Catalog.Validation.Variables
{
    using System.Xml.Linq;
    using Core.Contracts;
    using Helpers;

    internal class VariableCollectionValidator
    {
        public bool Validate(CatalogXmlValidator catalogValidator, XElement cubeElement)
        {
            Contract.RequiresNotNull(catalogValidator, nameof(catalogValidator));
            bool isValid = true;
            var variableElements = catalogValidator.CatalogNavigator.Variables.Variables(cubeElement);
            // This overwrites the initial true, so the duplicate check sets the starting result
            // for the loop.
            isValid = NamedElementValidator.ValidateNoDuplicateNames(catalogValidator, variableElements);

            foreach (var variableElement in variableElements)
            {
                isValid = new VariableValidator().Validate(catalogValidator, variableElement) && isValid;
            }

            return isValid;
        }
    }
}
