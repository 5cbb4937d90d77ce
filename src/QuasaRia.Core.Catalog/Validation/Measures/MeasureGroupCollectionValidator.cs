/*
 * Validates measure groups either across the whole catalog or within one cube element, and both
 * entry points share one routine. That routine checks the set for duplicate names, then hands each
 * group to a validator picked by its element type. It passes along the rest of the set so that a
 * unioned group can resolve references to its siblings.
 */
namespace QuasaRia.Core.Catalog.Validation.Measures
{
    using System.Linq;
    using System.Collections.Generic;
    using System.Xml.Linq;
    using QuasaRia.Core.Catalog.Validation.Helpers;
    using QuasaRia.Core.Contracts;

    internal class MeasureGroupCollectionValidator
    {
        public bool Validate(CatalogXmlValidator catalogValidator)
        {
            Contract.RequiresNotNull(catalogValidator, nameof(catalogValidator));
            var measureGroups = catalogValidator.CatalogNavigator.MeasureGroups.MeasureGroups();

            return ValidateMeasureGroups(catalogValidator, measureGroups);
        }

        public bool Validate(CatalogXmlValidator catalogValidator, XElement cubeElement)
        {
            Contract.RequiresNotNull(catalogValidator, nameof(catalogValidator));
            Contract.RequiresNotNull(cubeElement, nameof(cubeElement));
            var measureGroups = catalogValidator.CatalogNavigator.MeasureGroups.MeasureGroupsInCube(cubeElement);

            return ValidateMeasureGroups(catalogValidator, measureGroups);
        }

        private static bool ValidateMeasureGroups(CatalogXmlValidator catalogValidator, IEnumerable<XElement> measureGroups)
        {
            bool isValid = true;
            // An empty set passes with no messages.
            if (measureGroups.Any())
            {
                isValid = NamedElementValidator.ValidateNoDuplicateNames(catalogValidator, measureGroups) && isValid;
                foreach (var measureGroupElement in measureGroups)
                {
                    // XElement compares by reference, so Except drops only this element; with
                    // groups A, B and C and A being checked, B and C remain.
                    var otherMeasureGroups = measureGroups.Except(new[] { measureGroupElement });
                    isValid = MeasureGroupValidator.CreateValidator(measureGroupElement, otherMeasureGroups).Validate(catalogValidator, measureGroupElement) && isValid;
                }
            }

            return isValid;
        }
    }
}
