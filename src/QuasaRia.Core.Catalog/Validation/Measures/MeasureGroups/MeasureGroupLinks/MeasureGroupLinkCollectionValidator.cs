/*
 * Validates every MeasureGroupLink of a query group against the measure-group names that group
 * references, using one shared link validator.
 */
namespace QuasaRia.Core.Catalog.Validation.Measures.MeasureGroups.MeasureGroupLinks
{
    using System.Collections.Generic;
    using System.Xml.Linq;

    internal class MeasureGroupLinkCollectionValidator
    {
        public bool Validate(CatalogXmlValidator catalogValidator, XElement queryGroupElement, IEnumerable<string> measureGroupNames, string cubeName)
        {
            bool isValid = true;
            var measureGroupLinks = catalogValidator.CatalogNavigator.MeasureGroups.MeasureGroupLinksQueryGroup(queryGroupElement);
            var validator = new MeasureGroupLinkValidator();
            foreach (var measureGroupLinkElement in measureGroupLinks)
            {
                // The non-short-circuit &= still calls Validate for each link after a failure, so
                // every broken link is reported.
                isValid &= validator.Validate(catalogValidator, measureGroupLinkElement, measureGroupNames, cubeName);
            }

            return isValid;
        }
    }
}
