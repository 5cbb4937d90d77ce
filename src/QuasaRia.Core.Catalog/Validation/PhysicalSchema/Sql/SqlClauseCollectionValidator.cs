/*
 * Checks the SQL expression children of a calculated column or view element. At least one
 * expression must exist, each one must pass SqlClauseValidator, and no dialect may appear twice
 * when compared without regard to case.
 */
namespace QuasaRia.Core.Catalog.Validation.PhysicalSchema.Sql
{
    using Core.Contracts;
    using Core.Extensions;
    using Core.Validation;
    using System;
    using System.Linq;
    using System.Xml.Linq;

    internal class SqlClauseCollectionValidator
    {
        public bool Validate(CatalogXmlValidator catalogValidator, XElement elementWithExpressions)
        {
            Contract.RequiresNotNull(catalogValidator, nameof(catalogValidator));
            Contract.RequiresNotNull(elementWithExpressions, nameof(elementWithExpressions));

            bool isValid = true;
            // The element must carry a name attribute, because its value is read directly for use
            // in the messages.
            var elementName = elementWithExpressions.Attribute("name").Value;
            var elementType = elementWithExpressions.Name.LocalName;

            var sqlClauseElements = catalogValidator.CatalogNavigator.Columns.CalculatedColumnExpressions(elementWithExpressions);

            if (!sqlClauseElements.Any())
            {
                catalogValidator.AddValidationMessage(ValidationLevel.Error, $"{elementType} '{elementName}' does not have an Sql expressions.");
                isValid = false;
            }

            // Every expression is checked even after one fails, so each missing dialect or empty
            // SQL text gets its own message.
            foreach (var sqlClauseElement in sqlClauseElements)
            {
                isValid = new SqlClauseValidator().Validate(catalogValidator, sqlClauseElement, elementName, elementWithExpressions.Name.LocalName) && isValid;
            }

            // The duplicate check runs only when every expression passed, because the lambda below
            // reads the dialect attribute without a null check. For example, dialects "A" and "a"
            // count as duplicates.
            if (isValid)
            {
                var dialectValues = sqlClauseElements.Select(e => e.Attribute("dialect").Value);
                var duplicateDialectValues = dialectValues.FindDuplicates(StringComparison.OrdinalIgnoreCase);
                if (duplicateDialectValues.Any())
                {
                    // Distinct keeps each repeated dialect listed once in the message.
                    catalogValidator.AddValidationMessage(ValidationLevel.Error, $"{elementType} '{elementName}' has duplicate sql expressions for Sql dialects: {duplicateDialectValues.Distinct().JoinNonNullOrWhitespace(", ")}.");
                    isValid = false;
                }
            }

            return isValid;
        }
    }
}
