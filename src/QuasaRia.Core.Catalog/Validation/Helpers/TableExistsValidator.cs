/*
 * Checks that the table named by one of an element's attributes exists among the PhysicalSchema
 * tables known to the catalog navigator. A missing or blank attribute returns false without adding
 * a message, because the caller's required-attribute check already reports it. The placeholder
 * value is accepted without any lookup.
 */
using System.Xml.Linq;

using QuasaRia.Core.Contracts;
using Humanizer;

namespace QuasaRia.Core.Catalog.Validation.Helpers
{
    internal class TableExistsValidator
    {
        /// <summary>
        /// An attribute equal to this exact text, compared case-sensitively, skips the
        /// physical-schema lookup.
        /// </summary>
        public const string LookupDimensionTablePlaceholder = "[LookupDimension]";

        public static bool VerifyTableExists(CatalogXmlValidator catalogValidator, XElement element, string attributeName, string objectName)
        {
            Contract.RequiresNotNull(catalogValidator, nameof(catalogValidator));
            Contract.RequiresNotNull(element, nameof(element));
            Contract.RequiresNotNullOrEmpty(attributeName, nameof(attributeName));

            string tableName = element.Attribute(attributeName)?.Value;

            // A blank table name fails here, and the condition below is skipped, so no second
            // message is added.
            bool result = !string.IsNullOrWhiteSpace(tableName);

            if (result 
                && tableName.Equals(LookupDimensionTablePlaceholder) == false
                && catalogValidator.CatalogNavigator.Tables.TableExists(tableName) == false)
            {
                // Humanize turns the attribute name into lower-case words for the message, so
                // "factTable" would read as "fact table".
                catalogValidator.AddValidationMessage(QuasaRia.Core.Validation.ValidationLevel.Error, $"The {element.Name.LocalName} named '{objectName}' has a {attributeName.Humanize(LetterCasing.LowerCase)} named '{tableName}' which does not exist in the list of tables in the PhysicalSchema.");
                result = false;
            }

            return result;
        }
    }
}
