/*
 * Checks a Table element with the base named-element checks and table as its required attribute.
 * It then checks each column with a validator from ColumnValidator.CreateValidator and confirms
 * that column names are unique. All of these run whatever earlier checks returned, so one pass
 * reports every problem found.
 */
namespace QuasaRia.Core.Catalog.Validation.PhysicalSchema.Tables
{
    using System.Xml.Linq;
    using Columns;
    using Core.Contracts;
    using Helpers;

    internal class TableValidator : NamedElementValidator
    {
        public TableValidator()
        {
            this.requiredAttributes = new string[]
            {
                "table"
            };
        }

        public override bool Validate(CatalogXmlValidator catalogValidator, XElement tableElement)
        {
            Contract.RequiresNotNull(catalogValidator, nameof(catalogValidator));
            Contract.RequiresNotNull(tableElement, nameof(tableElement));

            bool isValid = base.Validate(catalogValidator, tableElement);

            var columnElements = catalogValidator.CatalogNavigator.Columns.Columns(tableElement);
            foreach (var columnElement in columnElements)
            {
                // A new validator is created for each column because the right kind depends on
                // that column element.
                isValid = ColumnValidator.CreateValidator(columnElement)
                    .Validate(catalogValidator, columnElement) && isValid;
            }

            isValid = NamedElementValidator.ValidateNoDuplicateNames(catalogValidator, columnElements) && isValid;

            return isValid;
        }
    }
}
