/*
 * Checks one ColumnSource element: its table attribute must be set and must name a table in the
 * physical schema, and its column attribute must be set; each problem adds its own error message.
 */
namespace QuasaRia.Core.Catalog.Validation.PhysicalSchema.Columns.Sources
{
    using System.Xml.Linq;
    using QuasaRia.Core.Catalog.Validation.Helpers;
    using QuasaRia.Core.Contracts;
    using QuasaRia.Core.Validation;
    using Humanizer;

    internal class ColumnSourceValidator
    {
        public bool Validate(CatalogXmlValidator catalogValidator, XElement columnSourceElement)
        {
            Contract.RequiresNotNull(catalogValidator, nameof(catalogValidator));
            Contract.RequiresNotNull(columnSourceElement, nameof(columnSourceElement));
            bool isValid = true;

            var tableAttribute = columnSourceElement.Attribute("table");
            if (string.IsNullOrWhiteSpace(tableAttribute?.Value))
            {
                catalogValidator.AddValidationMessage(ValidationLevel.Error, "A ColumnSource element is missing its table attribute.");
            }
            else
            {
                string columnSourceTableName = tableAttribute.Value;
                // Humanizing 'table' in lower case yields 'table', the word placed in the message.
                string attributeName = "table".Humanize(LetterCasing.LowerCase);
                isValid = catalogValidator.CatalogNavigator.Tables.TableExists(columnSourceTableName);
                if (!isValid)
                {
                    // Two levels up, past the column-sources collection, sits the owning element;
                    // its element name and name attribute go into the message to show where the
                    // unknown table is referenced.
                    var parentElement = columnSourceElement.Parent.Parent;
                    catalogValidator.AddValidationMessage(ValidationLevel.Error, "The " + parentElement.Name.LocalName + " named '" + parentElement.Attribute("name")?.Value + "' has a " + attributeName + " named '" + columnSourceTableName + "' which does not exist in the list of tables in the PhysicalSchema.");
                }
            }

            // The column check runs whatever the table outcome, so one source can yield two
            // messages.
            if (string.IsNullOrWhiteSpace(columnSourceElement.Attribute("column")?.Value))
            {
                catalogValidator.AddValidationMessage(ValidationLevel.Error, "A ColumnSource element is missing its column attribute.");
            }

            return isValid;
        }
    }
}
