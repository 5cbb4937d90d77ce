/*
 * Checks one MeasureGroupLink in three stages that gate each other. First its three required
 * attributes must be present, then the named relationship must exist in the catalog, then both
 * linked measure groups must appear among the names passed in. A failed stage stops the later
 * ones, so a bad link reports the problems of the first failing stage only.
 */
namespace QuasaRia.Core.Catalog.Validation.Measures.MeasureGroups.MeasureGroupLinks
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using QuasaRia.Core.Catalog.Validation.Helpers;
    using QuasaRia.Core.Validation;

    internal class MeasureGroupLinkValidator
    {
        public bool Validate(CatalogXmlValidator catalogValidator, XElement measureGroupLinkElement, IEnumerable<string> measureGroupNames, string cubeName)
        {
            bool isValid = true;
            isValid = RequiredAttributesValidator.ValidateRequiredAttributes(new string[] { "measureGroup", "foreignMeasureGroup", "relationship" }, measureGroupLinkElement, catalogValidator, "MeasureGroupLink", "relationship");
            // The relationship value is read only when all three attributes are present; without
            // this gate Attribute("relationship") could be null.
            if (isValid)
            {
                var relationship = measureGroupLinkElement.Attribute("relationship").Value;
                isValid = catalogValidator.CatalogNavigator.Relationships.RelationshipExists(relationship);
                if (!isValid)
                {
                    catalogValidator.AddValidationMessage(ValidationLevel.Error, "A MeasureGroupLink in cube '" + cubeName + "' references a relationship which does not exist. Attempted Value: '" + relationship + "'.");
                }
            }

            // Both measure-group checks run even if the first fails, so a link naming two unknown
            // groups gets two messages.
            if (isValid)
            {
                isValid = ValidateMeasureGroupExists(catalogValidator, measureGroupLinkElement.Attribute("measureGroup")?.Value, measureGroupNames, cubeName) && isValid;
                isValid = ValidateMeasureGroupExists(catalogValidator, measureGroupLinkElement.Attribute("foreignMeasureGroup")?.Value, measureGroupNames, cubeName) && isValid;
            }

            return isValid;
        }

        private string CubeName(XElement cubeElement)
        {
            return cubeElement.Attribute("name")?.Value;
        }

        private bool ValidateMeasureGroupExists(CatalogXmlValidator catalogValidator, string measureGroupName, IEnumerable<string> measureGroupNames, string cubeName)
        {
            bool isValid = true;

            // Matching ignores case under ordinal rules, so a link naming 'sales' matches a
            // reference named 'Sales'.
            if (!measureGroupNames.Any(mg => measureGroupName.Equals(mg, System.StringComparison.OrdinalIgnoreCase)))
            {
                string message = "A MeasureGroupLink in cube '" + cubeName + "' references a measure group which does not have a corresponding measure group reference in the query group.  Attempted value: '" + measureGroupName + "'.";
                catalogValidator.AddValidationMessage(ValidationLevel.Error, message);
                isValid = false;
            }

            return isValid;
        }
    }
}
