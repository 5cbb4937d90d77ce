/*
 * Checks a calculated column with the base column checks and dataType set as its required
 * attribute. Only when those pass does it also check the column's SQL expressions, so a column
 * that already failed gets no further messages.
 */
namespace QuasaRia.Core.Catalog.Validation.PhysicalSchema.Columns
{
    using Sql;
    using System.Xml.Linq;

    internal class CalculatedColumnValidator : ColumnValidator
    {
        public CalculatedColumnValidator()
        {
            this.requiredAttributes = new string[]
            {
                "dataType"
            };
        }

        public override bool Validate(CatalogXmlValidator catalogValidator, XElement calculatedColumnElement, string tableName)
        {
            var isValid = base.Validate(catalogValidator, calculatedColumnElement, tableName);

            if (isValid)
            {
                isValid = new SqlClauseCollectionValidator().Validate(catalogValidator, calculatedColumnElement);
            }

            return isValid;
        }
    }
}
