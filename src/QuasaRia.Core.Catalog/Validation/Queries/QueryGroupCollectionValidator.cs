/*
 * Checks the query groups of one cube. A cube with no query groups is an error. Otherwise each
 * group gets a type-specific validator and is checked against the cube's measure groups and the
 * shared measure groups.
 */
namespace QuasaRia.Core.Catalog.Validation.Queries
{
    using System.Linq;
    using System.Xml.Linq;
    using Core.Contracts;
    using Core.Validation;

    internal class QueryGroupCollectionValidator
    {
        public bool Validate(CatalogXmlValidator catalogValidator, XElement cubeElement)
        {
            Contract.RequiresNotNull(catalogValidator, nameof(catalogValidator));

            var queryGroupsElements = catalogValidator.CatalogNavigator.QueryGroups.QueryGroupsInCube(cubeElement);

            bool isValid = queryGroupsElements.Any();

            if (isValid)
            {
                // These lookups are done once and the same sequences are passed to every query
                // group.
                var measureGroupInCubeElements = catalogValidator.CatalogNavigator.MeasureGroups.MeasureGroupsInCube(cubeElement);
                var managedSharedMeasureGroups = catalogValidator.CatalogNavigator.MeasureGroups.MeasureGroups();
                var cubeName = cubeElement.NameAttributeValue();

                foreach (var queryGroupElement in queryGroupsElements)
                {
                    // The call comes before `&& isValid`, so every query group is checked even
                    // after one fails.
                    isValid = QueryGroupValidator.CreateValidator(queryGroupElement)
                        .Validate(catalogValidator, queryGroupElement, measureGroupInCubeElements, managedSharedMeasureGroups, cubeName) && isValid;
                }
            }
            else
            {
                // This is the only message this method adds; messages for individual groups come
                // from their own validators.
                string cubeName = cubeElement.NameAttributeValue();
                catalogValidator.AddValidationMessage(ValidationLevel.Error, $"A cube named '{cubeName}' does not have any query groups.");
            }

            return isValid;
        }
    }
}
