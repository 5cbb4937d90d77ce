/*
 * Validates one measure. The named-element checks, including a required aggregator attribute, must
 * pass first. The measure then needs either a column-sources element, whose entries are validated,
 * or a non-blank column attribute.
 */
namespace QuasaRia.Core.Catalog.Validation.Measures
{
    using System.Xml.Linq;
    using QuasaRia.Core.Catalog.Validation.Helpers;
    using QuasaRia.Core.Catalog.Validation.PhysicalSchema.Columns.Sources;
    using QuasaRia.Core.Contracts;
    using QuasaRia.Core.Validation;

    internal class MeasureValidator : NamedElementValidator
    {
        public MeasureValidator()
        {
            // Beyond what the base enforces, every measure must carry an aggregator.
            requiredAttributes = new string[] { "aggregator" };
        }

        public bool Validate(CatalogXmlValidator catalogValidator, XElement measureElement, XElement measureGroupElement)
        {
            Contract.RequiresNotNull(catalogValidator, nameof(catalogValidator));
            Contract.RequiresNotNull(measureElement, nameof(measureElement));
            Contract.RequiresNotNull(measureGroupElement, nameof(measureGroupElement));
            bool isValid = base.Validate(catalogValidator, measureElement);

            // Source checks are skipped when the basic checks failed.
            if (isValid)
            {
                var columnSources = catalogValidator.CatalogNavigator.Columns.ColumnSources(measureElement);
                // A null result means no column sources were defined; for example, a measure with
                // only column="Amount" passes here, while one with neither gets an error naming
                // the measure and its group.
                if (columnSources == null)
                {
                    var column = measureElement.Attribute("column")?.Value;
                    if (string.IsNullOrWhiteSpace(column))
                    {
                        string measureName = measureElement.NameAttributeValue();
                        string measureGroupName = measureGroupElement.NameAttributeValue();
                        catalogValidator.AddValidationMessage(ValidationLevel.Error, string.Format("Measure '{0}' in measure group '{1}' does not have any column sources or a column name defined.  One or the other is required.", measureName, measureGroupName));
                        isValid = false;
                    }
                }
                else
                {
                    // With sources present, the column attribute is not consulted at all.
                    isValid = new ColumnSourceCollectionValidator().Validate(catalogValidator, columnSources);
                }
            }

            return isValid;
        }
    }
}
