/*
 * Validates a DataDimension element in stages, each of which runs only if every earlier stage
 * passed. The stages are: the inherited name check together with a required table attribute, a
 * lookup of that table in the physical schema, each of the dimension's DimensionLinks, and then
 * each of its FilterDimensions. Because of this gating, a missing table means no link or filter
 * messages are produced for that dimension.
 */
using System.Xml.Linq;
using QuasaRia.Core.Catalog.Validation.Helpers;

namespace QuasaRia.Core.Catalog.Validation.Dimensions
{
    internal class DataDimensionValidator : DimensionValidator
    {
        public DataDimensionValidator()
        {
            // DimensionValidator adds nothing of its own, so the effective rule is a non-blank
            // name plus a non-blank table attribute.
            requiredAttributes = new string[] { "table" };
        }

        public override bool Validate(CatalogXmlValidator catalogValidator, XElement dataDimensionElement)
        {
            bool result = base.Validate(catalogValidator, dataDimensionElement);

            if (result)
            {
                // name is the protected field set by base.Validate, so this call must come after
                // the base check.
                result = TableExistsValidator.VerifyTableExists(catalogValidator, dataDimensionElement, "table", name);
            }

            if (result)
            {
                result = ValidateDimensionLinks(catalogValidator, dataDimensionElement);
            }

            if (result)
            {
                result = ValidateFilterDimensions(catalogValidator, dataDimensionElement);
            }

            return result;
        }

        private bool ValidateFilterDimensions(CatalogXmlValidator catalogValidator, XElement dataDimensionElement)
        {
            bool result = true;

            foreach (XElement filterDimensionElement in catalogValidator.CatalogNavigator.Dimensions.FilterDimensionElements(dataDimensionElement))
            {
                // Every filter dimension is visited, and a failure in one does not skip the rest.
                result = new FilterDimensionValidator().Validate(catalogValidator, filterDimensionElement) && result;
            }

            return result;
        }

        private bool ValidateDimensionLinks(CatalogXmlValidator catalogValidator, XElement dataDimensionElement)
        {
            bool result = true;

            foreach (XElement dimensionLinkElement in catalogValidator.CatalogNavigator.Dimensions.DimensionLinkElements(dataDimensionElement))
            {
                // The data dimension is passed as the parent so that the link's messages can quote
                // its name and element type.
                result = new DimensionLinkValidator().Validate(catalogValidator, dimensionLinkElement, dataDimensionElement) && result;
            }

            return result;
        }
    }
}
