/*
 * Checks one module reference inside a cube: after the named-element checks pass, its name must be
 * a key of the module dictionary built from the catalog.
 */
namespace QuasaRia.Core.Catalog.Validation.Modules
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using QuasaRia.Core.Catalog.Validation.Helpers;
    using QuasaRia.Core.Validation;

    internal class ModuleReferenceValidator : NamedElementValidator
    {
        public ModuleReferenceValidator()
        {
            requiredAttributes = Enumerable.Empty<string>();
        }

        internal bool Validate(CatalogXmlValidator catalogValidator, XElement moduleRef, Dictionary<XName, XElement> modules, string cubeUniqueName)
        {
            bool isValid = base.Validate(catalogValidator, moduleRef);

            // The lookup is skipped when the base checks failed.
            if (isValid)
            {
                string attributeValue = moduleRef.Attribute("name").Value;
                // The string converts implicitly to XName for the lookup, and a miss reports the
                // module and cube names.
                if (!modules.ContainsKey(attributeValue))
                {
                    catalogValidator.AddValidationMessage(ValidationLevel.Error, "Module '" + attributeValue + "' in cube '" + cubeUniqueName + "' does not exist in the modules defined in the catalog.");
                    isValid = false;
                }
            }

            return isValid;
        }
    }
}
