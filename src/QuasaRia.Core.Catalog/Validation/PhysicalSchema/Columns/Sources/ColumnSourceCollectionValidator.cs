/*
 * Validates each ColumnSource child of a column-sources element, sharing one validator across
 * them.
 */
namespace QuasaRia.Core.Catalog.Validation.PhysicalSchema.Columns.Sources
{
    using System.Xml.Linq;
    using QuasaRia.Core.Catalog.Validation.Helpers;
    using QuasaRia.Core.Contracts;

    internal class ColumnSourceCollectionValidator
    {
        internal bool Validate(CatalogXmlValidator catalogValidator, XElement columnSourceCollectionElement)
        {
            Contract.RequiresNotNull(catalogValidator, "catalogValidator");
            Contract.RequiresNotNull(columnSourceCollectionElement, "columnSourceCollectionElement");
            bool isValid = true;

            // Only direct children with that element name are taken; other children are ignored,
            // and an empty list passes.
            var columnSources = columnSourceCollectionElement.Elements(CatalogXmlNavigator.ElementNames.ColumnSource);

            var validator = new ColumnSourceValidator();
            foreach (var columnSource in columnSources)
            {
                // &= keeps validating after a failure, so each bad source is reported.
                isValid &= validator.Validate(catalogValidator, columnSource);
            }

            return isValid;
        }
    }
}
