/*
 * Validates a related-table entry of a multiple-table measure group: its relatedTable and
 * relationship attributes must both be present, and the relationship must exist in the catalog.
 */
namespace QuasaRia.Core.Catalog.Validation.Measures.MeasureGroups.Relatable
{
    using System.Xml.Linq;
    using QuasaRia.Core.Catalog.Validation.Helpers;
    using QuasaRia.Core.Contracts;
    using QuasaRia.Core.Validation;

    internal class MultipleTableMeasureGroupRelatedTableValidator
    {
        public virtual bool Validate(CatalogXmlValidator catalogValidator, XElement element, string multiTableMeasureGroupName)
        {
            Contract.RequiresNotNull(catalogValidator, "catalogValidator");
            Contract.RequiresNotNull(element, "element");
            bool isValid = true;

            isValid = RequiredAttributesValidator.ValidateRequiredAttributes(new string[] { "relatedTable", "relationship" }, element, catalogValidator, element.Name.LocalName, multiTableMeasureGroupName);
            // The relationship lookup runs only after both attributes are present, because
            // Attribute("relationship").Value would otherwise throw on a missing attribute.
            if (isValid)
            {
                var relationship = element.Attribute("relationship").Value;
                if (!catalogValidator.CatalogNavigator.Relationships.RelationshipExists(relationship))
                {
                    // The message names the owning measure group so the failing entry can be
                    // located.
                    catalogValidator.AddValidationMessage(ValidationLevel.Error, "The relationsip named '" + relationship + "' does not exist in the catalog.  A MultiTableMeasureGroup named " + multiTableMeasureGroupName + " is attempting to use it.");
                    isValid = false;
                }
            }

            return isValid;
        }
    }
}
