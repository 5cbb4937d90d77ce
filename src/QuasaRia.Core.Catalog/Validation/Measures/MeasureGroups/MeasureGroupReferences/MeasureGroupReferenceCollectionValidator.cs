/*
 * Checks the measure-group references inside a parent element. There must be at least one, each
 * must pass its own validator against the names available to it, and no name may appear twice.
 * Each duplicate name gets its own error message.
 */
namespace QuasaRia.Core.Catalog.Validation.Measures.MeasureGroups.MeasureGroupReferences
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using QuasaRia.Core.Catalog.Validation.Helpers;
    using QuasaRia.Core.Contracts;
    using QuasaRia.Core.Extensions;
    using QuasaRia.Core.Validation;

    internal class MeasureGroupReferenceCollectionValidator
    {
        public bool Validate(CatalogXmlValidator catalogValidator, XElement parentElement, IEnumerable<string> availableMeasureGroupNames)
        {
            bool isValid = true;
            var queryGroupMeasureGroups = catalogValidator.CatalogNavigator.MeasureGroups.MeasureGroupReferencesInQueryGroup(parentElement);
            if (queryGroupMeasureGroups.Any())
            {
                var validator = new MeasureGroupReferenceValidator();
                List<string> names = new List<string>();
                foreach (var element in queryGroupMeasureGroups)
                {
                    // Names are collected in the same pass that validates each reference, and &=
                    // keeps validating after a failure.
                    isValid &= validator.Validate(catalogValidator, element, parentElement, availableMeasureGroupNames);
                    names.Add(element.NameAttributeValue());
                }

                // Duplicates are found ignoring case, so references 'Sales' and 'SALES' count as
                // the same group and one message names it.
                var duplicateNames = names.FindDuplicates(System.StringComparison.OrdinalIgnoreCase);
                if (duplicateNames.Any())
                {
                    isValid = false;
                    foreach (var name in duplicateNames)
                    {
                        catalogValidator.AddValidationMessage(ValidationLevel.Error, "The MeasureGroup references in " + parentElement.Name.LocalName + " " + parentElement.NameAttributeValue() + " contains duplicate references to measure group '" + name + "'.");
                    }
                }
            }
            else
            {
                // An empty reference list is an error in itself.
                isValid = false;
                string message = "A " + parentElement.Name.LocalName + " does not have any measure groups.  At least one measure group is required.";
                catalogValidator.AddValidationMessage(ValidationLevel.Error, message);
            }

            return isValid;
        }
    }
}
