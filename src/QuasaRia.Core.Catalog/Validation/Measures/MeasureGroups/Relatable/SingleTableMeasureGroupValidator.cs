/*
 * Validates a single-table measure group using only the relatable checks, adding none of its own.
 */
namespace QuasaRia.Core.Catalog.Validation.Measures.MeasureGroups.Relatable
{
    using System.Xml.Linq;

    internal class SingleTableMeasureGroupValidator : RelatableMeasureGroupValidator
    {
        public override bool Validate(CatalogXmlValidator catalogValidator, XElement measureGroupElement)
        {
            return base.Validate(catalogValidator, measureGroupElement);
        }
    }
}
