/*
 * Checks a measures query group. Its measure group references are checked against the names of the
 * cube's own and the shared measure groups, and then its links are checked using the cube name.
 */
namespace QuasaRia.Core.Catalog.Validation.Queries.Measures
{
    using QuasaRia.Core.Catalog.Validation.Measures.MeasureGroups.MeasureGroupLinks;
    using QuasaRia.Core.Catalog.Validation.Measures.MeasureGroups.MeasureGroupReferences;
    using System.Linq;
    using System.Xml.Linq;

    internal class MeasuresQueryGroupValidator : QueryGroupValidator
    {
        public override bool Validate(CatalogXmlValidator catalogValidator, XElement queryGroupElement, System.Collections.Generic.IEnumerable<XElement> measureGroupsInCube, System.Collections.Generic.IEnumerable<XElement> sharedMeasureGroups, string cubeName)
        {
            bool isValid = true;

            // Names from both sources go into one list, so a reference may point at either kind. A
            // name found in both sources appears twice.
            var allMeasureGroupNames = new System.Collections.Generic.List<string>();
            allMeasureGroupNames.AddRange(measureGroupsInCube.Select(mg => mg.NameAttributeValue()));
            allMeasureGroupNames.AddRange(sharedMeasureGroups.Select(mg => mg.NameAttributeValue()));

            // This assignment overwrites the initial true, so the reference check alone sets the
            // result so far.
            isValid = new MeasureGroupReferenceCollectionValidator()
                .Validate(catalogValidator, queryGroupElement, allMeasureGroupNames);

            var allMeasureGroupLinkElements = catalogValidator.CatalogNavigator.MeasureGroups.MeasureGroupReferencesInQueryGroup(queryGroupElement);
            // Links are checked only when the group has references. When they are checked, the
            // result is combined with the reference result.
            if (allMeasureGroupLinkElements.Any())
            {
                // Links are checked against the names of the referenced measure groups, not
                // against the full list built above.
                var measureGroupNames = allMeasureGroupLinkElements.Select(mg => mg.NameAttributeValue());
                isValid = new MeasureGroupLinkCollectionValidator()
                    .Validate(catalogValidator, queryGroupElement, measureGroupNames, cubeName) && isValid;
            }

            return isValid;
        }
    }
}
