/*
 * Base validator for physical-schema columns, with a factory that picks the column,
 * calculated-column or merged-column validator from the element's name; the overload taking a
 * table name falls back to the plain element checks.
 */
namespace QuasaRia.Core.Catalog.Validation.PhysicalSchema.Columns
{
    using System.Xml.Linq;
    using QuasaRia.Core.Catalog.Validation.Helpers;
    using QuasaRia.Core.Catalog.Validation.PhysicalSchema.Columns.Merged;
    using QuasaRia.Core.Contracts;

    internal class ColumnValidator : NamedElementValidator
    {
        /// <summary>
        /// The table name parameter is not used here; only the named-element checks run.
        /// </summary>
        public virtual bool Validate(CatalogXmlValidator catalogValidator, XElement columnElement, string tableName)
        {
            return this.Validate(catalogValidator, columnElement);
        }

        public static ColumnValidator CreateValidator(XElement element)
        {
            Contract.RequiresNotNull(element, nameof(element));

            // Names compare as full XName values, so the namespace and the local name must both
            // match.
            if (element.Name == (CatalogXmlNavigator.ElementNames.Column))
            {
                return new ColumnValidator();
            }

            if (element.Name == (CatalogXmlNavigator.ElementNames.CalculatedColumn))
            {
                return new CalculatedColumnValidator();
            }

            if (element.Name == (CatalogXmlNavigator.ElementNames.MergedColumn))
            {
                return new MergedColumnValidator();
            }

            // Any other element type throws rather than being silently skipped.
            throw new System.NotImplementedException("Cannot create validator for element: " + element.Name);
        }
    }
}
