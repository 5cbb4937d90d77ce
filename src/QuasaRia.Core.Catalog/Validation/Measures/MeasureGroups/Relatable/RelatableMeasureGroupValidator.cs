/*
 * Adds the checks shared by measure groups tied to tables: after the base and measure checks, a
 * group must name a non-blank table, and each of its dimension links is validated against the
 * group.
 */
namespace QuasaRia.Core.Catalog.Validation.Measures.MeasureGroups.Relatable
{
    using System.Xml.Linq;
    using QuasaRia.Core.Catalog.Validation.Dimensions;
    using QuasaRia.Core.Validation;

    internal abstract class RelatableMeasureGroupValidator : MeasureGroupValidator
    {
        public override bool Validate(CatalogXmlValidator catalogValidator, XElement measureGroupElement)
        {
            bool isValid = base.Validate(catalogValidator, measureGroupElement);

            string measureGroupName = measureGroupElement.NameAttributeValue();

            var table = measureGroupElement.Attribute("table")?.Value;
            // A missing attribute and one made only of spaces both fail.
            if (string.IsNullOrWhiteSpace(table))
            {
                catalogValidator.AddValidationMessage(ValidationLevel.Error, "The measure group named '" + measureGroupName + "' does not have its table attribute set.");
                isValid = false;
            }

            foreach (var dimensionLinkElement in catalogValidator.CatalogNavigator.Dimensions.DimensionLinkElements(measureGroupElement))
            {
                // Dimension links are checked even when the table is missing, so all problems are
                // listed together.
                isValid = new DimensionLinkValidator().Validate(catalogValidator, dimensionLinkElement, measureGroupElement) && isValid;
            }

            return isValid;
        }
    }
}
