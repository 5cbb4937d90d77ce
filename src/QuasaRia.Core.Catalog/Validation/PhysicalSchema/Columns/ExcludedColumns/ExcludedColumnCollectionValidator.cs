/*
 * Validates the catalog's excluded columns: each is checked as a column reference, then the whole
 * list is checked for duplicate names; every check runs even after a failure.
 */
namespace QuasaRia.Core.Catalog.Validation.PhysicalSchema.Columns.ExcludedColumns
{
    using QuasaRia.Core.Catalog.Validation.Helpers;

    internal class ExcludedColumnCollectionValidator
    {
        public bool Validate(CatalogXmlValidator catalogValidator)
        {
            bool isValid = true;
            var excludedColumns = catalogValidator.CatalogNavigator.Columns.ExcludedColumns();
            foreach (var element in excludedColumns)
            {
                isValid = new ColumnReferenceValidator().Validate(catalogValidator, element) && isValid;
            }

            isValid = NamedElementValidator.ValidateNoDuplicateNames(catalogValidator, excludedColumns) && isValid;

            return isValid;
        }
    }
}
