/*
 * Checks the attributes of a unioned query group. unionedMeasureGroup must be non-blank. When
 * foreignMeasureGroup is given, relationship must also be given and must name an existing
 * relationship. Each failure adds one message.
 */
namespace QuasaRia.Core.Catalog.Validation.Queries.Unions
{
    using System.Xml.Linq;
    using Core.Extensions;
    using Core.Validation;

    internal class UnionQueryGroupValidator : QueryGroupValidator
    {
        public override bool Validate(CatalogXmlValidator catalogValidator, XElement queryGroupElement, System.Collections.Generic.IEnumerable<XElement> measureGroupsInCube, System.Collections.Generic.IEnumerable<XElement> sharedMeasureGroups, string cubeName)
        {
            bool isValid = true;

            // The null-conditional access makes a missing attribute behave the same as a blank
            // one.
            var unionedMeasureGroupName = queryGroupElement.Attribute("unionedMeasureGroup")?.Value;
            if (string.IsNullOrWhiteSpace(unionedMeasureGroupName))
            {
                isValid = false;
                catalogValidator.AddValidationMessage(ValidationLevel.Error, $"A {queryGroupElement.Name.LocalName} in cube {cubeName} has a blank or missing unionedMeasureGroup attribute.");
            }

            var foreignMeasureGroupName = queryGroupElement.Attribute("foreignMeasureGroup")?.Value;
            var relationshipName = queryGroupElement.Attribute("relationship")?.Value;
            // foreignMeasureGroup is optional. When it is blank, the relationship attribute is not
            // looked at at all.
            if (!string.IsNullOrWhiteSpace(foreignMeasureGroupName))
            {
                if (string.IsNullOrWhiteSpace(relationshipName))
                {
                    isValid = false;
                    // The two relationship errors exclude each other, so at most one of them is
                    // reported for a group.
                    catalogValidator.AddValidationMessage(ValidationLevel.Error, $"A {queryGroupElement.Name.LocalName} in cube {cubeName} has a foreignMeasureGroup specified but the assoicated relationship attribute is missing.");
                }
                else if (!catalogValidator.CatalogNavigator.Relationships.RelationshipExists(relationshipName))
                {
                    isValid = false;
                    catalogValidator.AddValidationMessage(ValidationLevel.Error, $"A {queryGroupElement.Name.LocalName} in cube {cubeName} has a relationship specified which does not exist.");
                }
            }

            return isValid;
        }
    }
}
