/*
 * Runs the excluded-column, table and relationship checks in that order. Each runs even after an
 * earlier failure, and the result is true only if all three pass.
 */
namespace QuasaRia.Core.Catalog.Validation.PhysicalSchema
{
    using Columns.ExcludedColumns;
    using Relationships;
    using Tables;

    internal class PhysicalSchemaValidator
    {
        public bool Validate(CatalogXmlValidator catalogValidator)
        {
            bool isValid = true;

            isValid = new ExcludedColumnCollectionValidator().Validate(catalogValidator) && isValid;
            isValid = new TableCollectionValidator().Validate(catalogValidator) && isValid;
            isValid = new RelationshipCollectionValidator().Validate(catalogValidator) && isValid;

            return isValid;
        }
    }
}
