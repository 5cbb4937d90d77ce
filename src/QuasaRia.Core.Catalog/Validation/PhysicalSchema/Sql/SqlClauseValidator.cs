/*
 * Checks one SQL expression element, which needs a non-blank dialect attribute and non-blank text.
 * Both checks always run, so an element missing both gets two messages. elementName and
 * elementType only label the messages.
 */
namespace QuasaRia.Core.Catalog.Validation.PhysicalSchema.Sql
{
    using Core.Contracts;
    using Core.Extensions;
    using Core.Validation;
    using System;
    using System.Xml.Linq;

    internal class SqlClauseValidator
    {
        public bool Validate(CatalogXmlValidator catalogValidator, XElement sqlClauseElement, string elementName, string elementType)
        {
            Contract.RequiresNotNull(catalogValidator, nameof(catalogValidator));
            Contract.RequiresNotNull(sqlClauseElement, nameof(sqlClauseElement));

            bool isValid = true;

            if (string.IsNullOrWhiteSpace(sqlClauseElement.Attribute("dialect")?.Value))
            {
                catalogValidator.AddValidationMessage(ValidationLevel.Error, $"A Sql expression in {elementType} '{elementName}' is missing its dialect attribute.");
                isValid = false;
            }

            // XElement.Value joins all descendant text, so an element holding only whitespace
            // counts as missing its SQL.
            if (string.IsNullOrWhiteSpace(sqlClauseElement.Value))
            {
                catalogValidator.AddValidationMessage(ValidationLevel.Error, $"A Sql expression in {elementType} '{elementName}' is missing its SQL value.");
                isValid = false;
            }

            return isValid;
        }
    }
}
