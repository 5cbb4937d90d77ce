/*
 * Checks that a FilterDimension refers to a dimension that exists. After the inherited name check,
 * the name must equal the name attribute of one of the catalog's DataDimensions. Failing that, it
 * must equal the dimensionUniqueNameOverride on a DimensionLink of any DataDimension. If it
 * resolves to neither, one error names the parent DataDimension and the attempted value.
 */
using System.Linq;
using System.Xml.Linq;
using QuasaRia.Core.Catalog.Validation.Helpers;

namespace QuasaRia.Core.Catalog.Validation.Dimensions
{
    internal class FilterDimensionValidator : NamedElementValidator
    {
        public FilterDimensionValidator()
        {
            // No attributes beyond the name are required, because the reference is resolved by
            // name alone.
            requiredAttributes = Enumerable.Empty<string>();
        }

        public bool Validate(CatalogXmlValidator catalogValidator, XElement filterDimensionElement, XElement dataDimensionElement)
        {
            bool result = base.Validate(catalogValidator, filterDimensionElement);

            string dimensionName = filterDimensionElement.Attribute("name").Value;

            if (result)
            {
                var dataDimensions = catalogValidator.CatalogNavigator.Dimensions.DataDimensions();

                // This is a plain string equality, so the match is case-sensitive, unlike the
                // duplicate-name checks elsewhere.
                result = dataDimensions.Any(d => (d.Attribute("name")?.Value == dimensionName));

                if (!result)
                {
                    int dimensionCount = dataDimensions.Count();

                    // The !result condition stops the scan at the first dimension whose links
                    // supply a matching override.
                    for (int i = 0; !result && i < dimensionCount; i++)
                    {
                        result = catalogValidator.CatalogNavigator.Dimensions.DimensionLinkElements(dataDimensions.ElementAt(i)).Any(d => d.Attribute("dimensionUniqueNameOverride")?.Value == dimensionName);
                    }
                }
            }

            if (!result)
            {
                // The parent must have a name attribute, because its value is read directly for
                // the message.
                string parentElementName = dataDimensionElement.Attribute("name").Value;

                catalogValidator.AddValidationMessage(QuasaRia.Core.Validation.ValidationLevel.Error
                    , $"A FilterDimension element in DataDimension '{parentElementName}' references a dimension which cannot be found.  The name must be a DataDimension's name or the unique name override on a DimensionLink.  Attempted value: '{dimensionName}'.");
            }

            return result;
        }
    }
}
