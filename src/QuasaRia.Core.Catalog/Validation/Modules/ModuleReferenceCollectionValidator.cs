/*
 * Checks a cube's module references: the cube must reference at least one module, the references
 * must not repeat a name, and each reference must match a module defined in the catalog.
 */
namespace QuasaRia.Core.Catalog.Validation.Modules
{
    using System.Linq;
    using System.Xml.Linq;
    using QuasaRia.Core.Catalog.Validation.Helpers;
    using QuasaRia.Core.Contracts;
    using QuasaRia.Core.Extensions;
    using QuasaRia.Core.Validation;

    internal class ModuleReferenceCollectionValidator
    {
        public bool Validate(CatalogXmlValidator catalogValidator, XElement cubeElement)
        {
            Contract.RequiresNotNull(catalogValidator, "catalogValidator");
            Contract.RequiresNotNull(cubeElement, "cubeElement");

            bool isValid = true;
            string cubeName = cubeElement.Attribute("name").Value;
            // The catalog modules are indexed once and shared by every reference check.
            var modulesDictionary = catalogValidator.CatalogNavigator.Modules.Modules().ToUniqueDictionary(m => m.Name);
            var moduleReferences = catalogValidator.CatalogNavigator.Modules.ModuleReferences(cubeElement);
            // No references means the cube belongs to no module, which is reported as an error.
            isValid = moduleReferences.Any();
            if (isValid)
            {
                isValid = NamedElementValidator.ValidateNoDuplicateNames(catalogValidator, moduleReferences);

                // Per-reference checks run only when names are unique.
                if (isValid)
                {
                    foreach (var moduleReference in moduleReferences)
                    {
                        // Each reference gets a fresh validator and all of them run, so every
                        // unknown module is reported.
                        isValid = new ModuleReferenceValidator().Validate(catalogValidator, moduleReference, modulesDictionary, cubeName) && isValid;
                    }
                }
            }
            else
            {
                catalogValidator.AddValidationMessage(ValidationLevel.Error, "Cube '" + cubeName + "' is not part of any modules.");
            }

            return isValid;
        }
    }
}
