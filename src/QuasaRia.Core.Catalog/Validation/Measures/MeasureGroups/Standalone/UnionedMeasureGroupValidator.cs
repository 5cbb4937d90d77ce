/*
 * Validates a unioned measure group: after the base and measure checks, it checks the group's
 * measure-group references against the known names and then its merged columns. The names come
 * from every measure group in the catalog plus the sibling groups supplied at construction.
 */
namespace QuasaRia.Core.Catalog.Validation.Measures.MeasureGroups.Standalone
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using QuasaRia.Core.Catalog.Validation.Measures.MeasureGroups.MeasureGroupReferences;
    using QuasaRia.Core.Catalog.Validation.PhysicalSchema.Columns.Merged;
    using QuasaRia.Core.Contracts;
    using QuasaRia.Core.Validation;

    internal class UnionedMeasureGroupValidator : StandaloneMeasureGroupValidator
    {
        /// <summary>
        /// Sibling measure groups of the cube; never null after construction.
        /// </summary>
        private IEnumerable<XElement> otherMeasureGroupsInCube;

        public UnionedMeasureGroupValidator(IEnumerable<XElement> otherMeasureGroupsInCube)
        {
            this.otherMeasureGroupsInCube = otherMeasureGroupsInCube;
            // A null argument, which the factory passes by default, becomes an empty set so the
            // later Select needs no null check.
            if (this.otherMeasureGroupsInCube == null)
            {
                this.otherMeasureGroupsInCube = Enumerable.Empty<XElement>();
            }
        }

        public override bool Validate(CatalogXmlValidator catalogValidator, XElement measureGroupElement)
        {
            bool isValid = base.Validate(catalogValidator, measureGroupElement);
            // Each stage runs regardless of earlier failures.
            isValid = ValidateMeasureGroupReferences(catalogValidator, measureGroupElement) && isValid;
            isValid = ValidateMergedColumns(catalogValidator, measureGroupElement) && isValid;

            return isValid;
        }

        private bool ValidateMergedColumns(CatalogXmlValidator catalogValidator, XElement measureGroupElement)
        {
            var mergedColumns = catalogValidator.CatalogNavigator.Columns.MergedColumns(measureGroupElement);
            return new MergedColumnCollectionValidator().Validate(catalogValidator, mergedColumns);
        }

        private bool ValidateMeasureGroupReferences(CatalogXmlValidator catalogValidator, XElement measureGroupElement)
        {
            // Union drops exact duplicates, so a group that is both in the catalog list and among
            // the siblings counts once.
            var measureGroupNames = catalogValidator.CatalogNavigator.MeasureGroups.MeasureGroups().Select(mg => mg.NameAttributeValue()).Union(otherMeasureGroupsInCube.Select(mg => mg.NameAttributeValue()));
            return new MeasureGroupReferenceCollectionValidator().Validate(catalogValidator, measureGroupElement, measureGroupNames);
        }
    }
}
