/*
 * Base for all measure-group validators: it runs the shared named-element checks and then the
 * checks on the group's measures, and its factory picks the concrete subclass from the element's
 * local name.
 */
namespace QuasaRia.Core.Catalog.Validation.Measures
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using QuasaRia.Core.Catalog.SerializedObjects.Measures.MeasureGroups.Relatable;
    using QuasaRia.Core.Catalog.SerializedObjects.Measures.MeasureGroups.Standalone;
    using QuasaRia.Core.Catalog.Validation.Helpers;
    using QuasaRia.Core.Catalog.Validation.Measures.MeasureGroups.Relatable;
    using QuasaRia.Core.Catalog.Validation.Measures.MeasureGroups.Standalone;

    internal abstract class MeasureGroupValidator : NamedElementValidator
    {
        public MeasureGroupValidator()
        {
            // A measure group needs no attributes beyond those the named-element base enforces.
            requiredAttributes = Enumerable.Empty<string>();
        }

        public override bool Validate(CatalogXmlValidator catalogValidator, XElement measureGroupElement)
        {
            bool isValid = base.Validate(catalogValidator, measureGroupElement);
            // Measures are validated even when the group's own checks failed, so all errors
            // surface in one pass.
            isValid = new MeasureCollectionValidator().Validate(catalogValidator, measureGroupElement) && isValid;

            return isValid;
        }

        public static MeasureGroupValidator CreateValidator(XElement measureGroupElement, IEnumerable<XElement> otherMeasureGroupsInCube = null)
        {
            string elementName = measureGroupElement.Name.LocalName;
            // The element's local name must equal the serialized class name exactly, for example
            // 'SingleTableMeasureGroup'; only the unioned kind uses the other groups.
            if (elementName == nameof(SingleTableMeasureGroup))
            {
                return new SingleTableMeasureGroupValidator();
            }
            else if (elementName == nameof(MultipleTableMeasureGroup))
            {
                return new MultiTableMeasureGroupValidator();
            }
            else if (elementName == nameof(UnionedMeasureGroup))
            {
                return new UnionedMeasureGroupValidator(otherMeasureGroupsInCube);
            }
            else
            {
                throw new System.NotImplementedException($"Unknown measure group type: {elementName}.");
            }
        }
    }
}
