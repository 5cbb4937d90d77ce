/*
 * Adds multi-table rules to the relatable measure group checks, and runs them only after the base
 * checks pass. The group must have a RelatedTables element with at least one RelatedTable child,
 * and each child is passed to a related-table validator together with the group's name. A missing
 * or an empty RelatedTables element leads to the same error through one shared helper.
 */
namespace QuasaRia.Core.Catalog.Validation.Measures.MeasureGroups.Relatable
{
    using System.Linq;
    using System.Xml.Linq;
    using QuasaRia.Core.Catalog.Validation.Helpers;
    using QuasaRia.Core.Validation;

    internal class MultiTableMeasureGroupValidator : RelatableMeasureGroupValidator
    {
        /// <summary>
        /// Related tables are checked only when the base checks pass. An absent RelatedTables
        /// element and an empty one both get the same message.
        /// </summary>
        public override bool Validate(CatalogXmlValidator catalogValidator, XElement measureGroupElement)
        {
            bool isValid = base.Validate(catalogValidator, measureGroupElement);
            if (isValid)
            {
                string measureGroupName = measureGroupElement.NameAttributeValue();
                var relatedTablesElement = measureGroupElement.Element(CatalogXmlNavigator.ElementNames.RelatedTables);
                if (relatedTablesElement == null)
                {
                    // The message is added and the group is marked invalid when it has
                    // no related tables.
                    AddNoRelatedTablesValidationMessage(catalogValidator, measureGroupName);
                    isValid = false;
                }
                else
                {
                    var relatedTables = relatedTablesElement.Elements(CatalogXmlNavigator.ElementNames.RelatedTable);
                    // Elements is lazy, so Any only tests whether a child exists, and the foreach
                    // below enumerates the children again from the start.
                    if (relatedTables.Any())
                    {
                        // One validator instance is reused for every related table of this group.
                        var validator = new MultipleTableMeasureGroupRelatedTableValidator();
                        foreach (var relatedTable in relatedTables)
                        {
                            // The child's Validate call sits on the left of &&, so it is never
                            // short-circuited. If the first table fails and the second passes,
                            // both are checked and reported, and the result stays false.
                            isValid = validator.Validate(catalogValidator, relatedTable, measureGroupName) && isValid;
                        }
                    }
                    else
                    {
                        AddNoRelatedTablesValidationMessage(catalogValidator, measureGroupName);
                        isValid = false;
                    }
                }
            }

            return isValid;
        }

        private static void AddNoRelatedTablesValidationMessage(CatalogXmlValidator catalogValidator, string name)
        {
            catalogValidator.AddValidationMessage(ValidationLevel.Error, "A MultiTableMeasureGroup named '" + name + "' does not have any related table elements.");
        }
    }
}
