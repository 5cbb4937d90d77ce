/*
 * Validates the catalog's modules: names must be unique first, and only then is each module
 * checked on its own.
 */
namespace QuasaRia.Core.Catalog.Validation.Modules
{
    using QuasaRia.Core.Catalog.Validation.Helpers;
    using QuasaRia.Core.Contracts;

    internal class ModuleCollectionValidator
    {
        public bool Validate(CatalogXmlValidator catalogValidator)
        {
            Contract.RequiresNotNull(catalogValidator, "catalogValidator");
            bool isValid = true;
            var modules = catalogValidator.CatalogNavigator.Modules.Modules();

            isValid = NamedElementValidator.ValidateNoDuplicateNames(catalogValidator, modules);

            // With duplicate names present the per-module checks are skipped, and the result stays
            // false.
            if (isValid)
            {
                foreach (var module in modules)
                {
                    isValid = new ModuleValidator().Validate(catalogValidator, module) && isValid;
                }
            }

            return isValid;
        }
    }
}
