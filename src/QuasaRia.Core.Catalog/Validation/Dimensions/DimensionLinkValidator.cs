/*
 * Validates one DimensionLink inside a named parent element. The parent's name and element type
 * appear in every message. The dimension and relationship attributes must both be non-blank. Only
 * then are three further checks run, and all three run even if one of them fails: the override
 * attributes must be consistent, the named dimension must exist in the catalog navigator, and the
 * named relationship must exist there too. Each failed check adds its own error, so one bad link
 * can produce several messages.
 */
using System.Linq;
using System.Xml.Linq;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions;

namespace QuasaRia.Core.Catalog.Validation.Dimensions
{
    internal class DimensionLinkValidator
    {
        public bool Validate(CatalogXmlValidator catalogValidator, XElement dimensionLinkElement, XElement namedObjectElement)
        {
            bool result = true;

            // The parent must have a name attribute, because .Value is read without a null check.
            // DataDimensionValidator only reaches the links after its name check has passed.
            string parentElementName = namedObjectElement.Attribute("name").Value;
            string parentElementType = namedObjectElement.Name.LocalName;

            // This check gates the rest, because the later checks read the dimension and
            // relationship attributes with .Value and would fail on a missing attribute.
            result = ValidateRequiredAttributes(catalogValidator, dimensionLinkElement, parentElementName, parentElementType) && result;

            if (result)
            {
                // Each check is evaluated before && result, so all three always run once the
                // required attributes are present.
                result = ValidateOverrideAttributes(catalogValidator, dimensionLinkElement, parentElementName, parentElementType) && result;
                result = ValidateDimensionExists(catalogValidator, dimensionLinkElement, parentElementName, parentElementType) && result;
                result = ValidateRelationshipExists(catalogValidator, dimensionLinkElement, parentElementName, parentElementType) && result;
            }

            return result;
        }

        /// <summary>
        /// The relationship is looked up using the attribute text exactly as written. Any matching
        /// rules belong to the navigator.
        /// </summary>
        private bool ValidateRelationshipExists(CatalogXmlValidator catalogValidator, XElement dimensionLinkElement, string parentElementName, string parentElementType)
        {
            string relationshipName = dimensionLinkElement.Attribute("relationship").Value;
            bool result = catalogValidator.CatalogNavigator.Relationships.RelationshipExists(relationshipName);

            if (!result)
            {
                catalogValidator.AddValidationMessage(QuasaRia.Core.Validation.ValidationLevel.Error
                    , $"The relationship on a DimensionLink within a {parentElementType} named '{parentElementName}' does not exist.  Attempted value: '{relationshipName}'.");
            }

            return result;
        }

        private bool ValidateDimensionExists(CatalogXmlValidator catalogValidator
            , XElement dimensionLinkElement
            , string parentElementName
            , string parentElementType)
        {
            // This checks only the dimension the navigator knows by this name. A unique-name
            // override on the link plays no part in the lookup.
            string dimensionName = dimensionLinkElement.Attribute("dimension").Value;
            bool result = catalogValidator.CatalogNavigator.Dimensions.DimensionExists(dimensionName);

            if (!result)
            {
                catalogValidator.AddValidationMessage(QuasaRia.Core.Validation.ValidationLevel.Error
                    , $"The related dimension on a DimensionLink within a {parentElementType} named '{parentElementName}' does not exist.  Attempted value: '{dimensionName}'.");
            }

            return result;
        }

        /// <summary>
        /// If dimensionUniqueNameOverride is absent, the link passes this check whatever the
        /// caption override holds. If it is present but blank, that is an error. If it has a value,
        /// dimensionCaptionOverride must also be non-blank. For example,
        /// dimensionUniqueNameOverride="ShipRegion" with no caption override fails with the caption
        /// message.
        /// </summary>
        private bool ValidateOverrideAttributes(CatalogXmlValidator catalogValidator, XElement dimensionLinkElement, string parentElementName, string parentElementType)
        {
            bool result = true;

            var uniqueNameOverrideAttribute = dimensionLinkElement.Attribute("dimensionUniqueNameOverride");

            if (uniqueNameOverrideAttribute != null)
            {
                if (string.IsNullOrWhiteSpace(uniqueNameOverrideAttribute.Value))
                {
                    catalogValidator.AddValidationMessage(QuasaRia.Core.Validation.ValidationLevel.Error
                        , $"The dimensionUniqueNameOverride on a DimensionLink within a {parentElementType} named '{parentElementName}' is blank.  Either remove the attribute or provide a value.");
                    result = false;
                }
                else if (string.IsNullOrWhiteSpace(dimensionLinkElement.Attribute("dimensionCaptionOverride")?.Value))
                {
                    catalogValidator.AddValidationMessage(QuasaRia.Core.Validation.ValidationLevel.Error
                        , $"The dimensionCaptionOverride on a DimensionLink within a {parentElementType} named '{parentElementName}' is missing.  Either remove the dimensionUniqueNameOverride attribute or provide a value.");
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Whitespace-only values count as missing. Each missing attribute gets its own message and
        /// does not stop the check of the other.
        /// </summary>
        private bool ValidateRequiredAttributes(CatalogXmlValidator catalogValidator, XElement dimensionLinkElement, string parentElementName, string parentElementType)
        {
            bool result = true;
            string[] requiredAttributes = new string[] { "dimension", "relationship" };

            foreach (string requiredAttribute in requiredAttributes)
            {
                if (string.IsNullOrWhiteSpace(dimensionLinkElement.Attribute(requiredAttribute)?.Value))
                {
                    catalogValidator.AddValidationMessage(QuasaRia.Core.Validation.ValidationLevel.Error, $"The required attribute '{requiredAttribute}' is missing on a DimensionLink within a {parentElementType} named '{parentElementName}'.");
                    result = false;
                }
            }
            
            return result;
        }

        private bool DimensionOverrideExists(string dimensionName, System.Collections.Generic.IEnumerable<DataDimension> availableDimensions)
        {
            return availableDimensions.Where(d => d.Name == dimensionName).Count() > 1;
        }

        private bool DimensionExists(string dimensionName, System.Collections.Generic.IEnumerable<DataDimension> availableDimensions)
        {
            return availableDimensions.Any(d => d.Name == dimensionName);
        }
    }
}
