/*
 * Validates a merged column: the column's named-element checks must pass before its column-sources
 * element is validated entry by entry.
 */
namespace QuasaRia.Core.Catalog.Validation.PhysicalSchema.Columns.Merged
{
    using System.Xml.Linq;
    using QuasaRia.Core.Catalog.Validation.PhysicalSchema.Columns.Sources;

    internal class MergedColumnValidator : ColumnValidator
    {
        public override bool Validate(CatalogXmlValidator catalogValidator, XElement columnElement)
        {
            bool isValid = base.Validate(catalogValidator, columnElement);
            // Sources are skipped when the basic checks fail.
            if (isValid)
            {
                isValid = new ColumnSourceCollectionValidator().Validate(catalogValidator, catalogValidator.CatalogNavigator.Columns.ColumnSources(columnElement));
            }

            return isValid;
        }
    }
}
