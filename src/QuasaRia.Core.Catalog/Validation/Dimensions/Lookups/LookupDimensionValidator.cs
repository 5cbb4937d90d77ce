/*
 * Validates a LookupDimension element in stages, each gated on the one before. It first runs the
 * inherited name check. It then collects the names of the
 * AttributeDimensions/LookupAttributeDimension elements and rejects any that repeat. Next it walks
 * the Members and checks each member's AttributeMember entries against the declared attribute
 * dimensions. Finally it requires that MemberCaption's codeColumn and captionColumn each name a
 * declared attribute dimension. The case-insensitive dictionary built in the second stage is the
 * state shared by the member and caption checks.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using QuasaRia.Core.Catalog.Validation.Helpers;
using QuasaRia.Core.Extensions;

namespace QuasaRia.Core.Catalog.Validation.Dimensions.Lookups
{
    internal class LookupDimensionValidator : DimensionValidator
    {
        public override bool Validate(CatalogXmlValidator catalogValidator, XElement lookupDimensionElement)
        {
            bool result = base.Validate(catalogValidator, lookupDimensionElement);

            if (result)
            {
                string lookupDimensionName = lookupDimensionElement.NameAttributeValue();

                // Element returns null when AttributeDimensions is missing, which is treated as
                // having no attribute dimensions.
                IEnumerable<XElement> attributeDimensionElements = lookupDimensionElement
                    .Element(CatalogXmlNavigator.ElementNames.AttributeDimensions)
                    ?.Elements(CatalogXmlNavigator.ElementNames.LookupAttributeDimension) ?? Enumerable.Empty<XElement>();

                // The dictionary ignores case, so an AttributeMember with dimension="CODE" matches
                // a declared "Code". A repeated name simply overwrites its earlier entry, which is
                // why the separate list is also kept.
                var attributeDimensionsByName = new Dictionary<string, XElement>(System.StringComparer.InvariantCultureIgnoreCase);
                var attributeDimensionNames = new List<string>();

                foreach (XElement attributeDimensionElement in attributeDimensionElements)
                {
                    string attributeDimensionName = attributeDimensionElement.NameAttributeValue();

                    attributeDimensionsByName[attributeDimensionName] = attributeDimensionElement;
                    // For example, the names Code, Caption and code give the dictionary two keys
                    // and the list three entries, so the duplicate check below can still find
                    // Code/code.
                    attributeDimensionNames.Add(attributeDimensionName);
                }

                // Every declared name is checked, so repeated names are found here.
                result = ValidateAttributeNamesAreUnique(catalogValidator, attributeDimensionNames, lookupDimensionName);

                if (result)
                {
                    // A missing Members wrapper is treated as having no members, so the loop does
                    // not run and the dimension passes this stage.
                    IEnumerable<XElement> members = lookupDimensionElement
                        .Element(CatalogXmlNavigator.ElementNames.Members)
                        ?.Elements(CatalogXmlNavigator.ElementNames.Member) ?? Enumerable.Empty<XElement>();

                    // The count is taken once. The result && condition ends the loop at the first
                    // member that fails, so members after it are not checked.
                    int memberCount = members.Count();

                    for (int i = 0; result && i < memberCount; i++)
                    {
                        // A member without an Attributes wrapper yields an empty sequence and so
                        // falls into the failure branch below.
                        IEnumerable<XElement> attributeMembers = members.ElementAt(i).Element(CatalogXmlNavigator.ElementNames.Attributes)?.Elements(CatalogXmlNavigator.ElementNames.AttributeMember) ?? Enumerable.Empty<XElement>();

                        // Every member must carry at least one AttributeMember, otherwise the
                        // member fails and the loop stops.
                        if (attributeMembers.Count() == 0)
                        {
                            catalogValidator.AddValidationError($"The attribute dimension name '{name}' has been used multiple times in the Lookup Dimension '{lookupDimensionName}'.");
                            result = false;
                        }
                        else
                        {
                            // result is always true at this point, so the helper starts from a
                            // passing state and returns its own outcome.
                            result = ValidateLookupDimensionMembers(catalogValidator, result, lookupDimensionName, attributeDimensionsByName, attributeMembers);
                        }
                    }
                }

                if (result)
                {
                    // Element returns null when MemberCaption is missing; the lookup that follows
                    // reports the missing columns.
                    XElement memberCaptionElement = lookupDimensionElement.Element(CatalogXmlNavigator.ElementNames.MemberCaption);
                    // Plain assignment is enough because result is true here. The second call is
                    // combined with && so both columns are checked and both can report.
                    result = ValidateMemberCaptionAttributeExists(memberCaptionElement, "codeColumn", attributeDimensionsByName, catalogValidator, lookupDimensionName);
                    result = ValidateMemberCaptionAttributeExists(memberCaptionElement, "captionColumn", attributeDimensionsByName, catalogValidator, lookupDimensionName) && result;
                }
            }

            return result;
        }

        /// <summary>
        /// Duplicates are found with case ignored, and every name reported by FindDuplicates gets
        /// its own error.
        /// </summary>
        private bool ValidateAttributeNamesAreUnique(CatalogXmlValidator catalogValidator, IEnumerable<string> attributeNames, string dimensionName)
        {
            bool result = true;

            IEnumerable<string> duplicateNames = attributeNames.FindDuplicates(System.StringComparison.OrdinalIgnoreCase);

            foreach (var name in duplicateNames)
            {
                catalogValidator.AddValidationError($"The attribute dimension name '{name}' has been used multiple times in the Lookup Dimension '{dimensionName}'.");
                result = false;
            }

            return result;
        }

        /// <summary>
        /// A missing MemberCaption element leaves memberCaptionElement null. The null-conditional
        /// chain then turns that into a blank value, which is reported as a missing attribute.
        /// Existing names are matched through the case-insensitive dictionary.
        /// </summary>
        private bool ValidateMemberCaptionAttributeExists(XElement memberCaptionElement
            , string attributeName
            , Dictionary<string, XElement> attributeDimensionsByName
            , CatalogXmlValidator catalogValidator
            , string lookupDimensionName)
        {
            bool result = true;
            string attributeDimensionName = memberCaptionElement?.Attribute(attributeName)?.Value;

            if (string.IsNullOrWhiteSpace(attributeDimensionName))
            {
                catalogValidator.AddValidationError($"Lookup Dimension '{lookupDimensionName}' is missing a {attributeName} attribute on its MemberCaption element.");
                result = false;
            }
            else if (!attributeDimensionsByName.ContainsKey(attributeDimensionName))
            {
                catalogValidator.AddValidationError($"Lookup Dimension '{lookupDimensionName}' has a {attributeName} attribute value which doesn't exist in the attribute dimensions.  Attempted value: '{attributeDimensionName}'.");
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Every AttributeMember is checked, and a failure does not stop the loop. The dimension
        /// must be non-blank and declared, and the member's text must not be empty. Only members
        /// with a declared dimension go into the list. The duplicate-dimension check runs only when
        /// all members passed, so two AttributeMembers with dimension "Code" and "CODE" are
        /// reported as a repeat.
        /// </summary>
        private bool ValidateLookupDimensionMembers(CatalogXmlValidator catalogValidator
            , bool result
            , string lookupDimensionName
            , Dictionary<string, XElement> attributeDimensionsByName
            , IEnumerable<XElement> attributeMembers)
        {
            var attributeMemberDimensions = new List<string>();

            foreach (XElement attributeMember in attributeMembers)
            {
                string attributeMemberDimension = attributeMember.Attribute("dimension")?.Value;

                if (string.IsNullOrWhiteSpace(attributeMemberDimension))
                {
                    catalogValidator.AddValidationError($"An attribute member in lookup dimension '{lookupDimensionName}' is missing its dimension.");
                    result = false;
                }
                else if (!attributeDimensionsByName.ContainsKey(attributeMemberDimension))
                {
                    catalogValidator.AddValidationError($"Lookup dimension '{lookupDimensionName}' has an attribute member which is using a dimension that is not specified by the lookup dimension. Attempted value: '{attributeMemberDimension}'.");
                    result = false;
                }
                else
                {
                    attributeMemberDimensions.Add(attributeMemberDimension);

                    // Value is the element's text content. IsNullOrEmpty accepts whitespace-only
                    // text as a value.
                    if (string.IsNullOrEmpty(attributeMember.Value))
                    {
                        catalogValidator.AddValidationError($"An attribute member in lookup dimension is missing its value.  AttributeMember dimension: '{attributeMemberDimension}'");
                        result = false;
                    }
                }
            }

            if (result)
            {
                IEnumerable<string> duplicateMemberDimensions = attributeMemberDimensions.FindDuplicates(System.StringComparison.OrdinalIgnoreCase);

                foreach (string duplicateDimension in duplicateMemberDimensions)
                {
                    catalogValidator.AddValidationError($"A member in Lookup Dimension '{lookupDimensionName}' has specified the same dimension multiple times.  Dimension: '{duplicateDimension}'.");
                    result = false;
                }
            }

            return result;
        }
    }
}
