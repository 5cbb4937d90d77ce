/*
 * Lookup tables get only the base named-element checks. The constructor sets no required
 * attributes, and the override just defers to the base.
 */
namespace QuasaRia.Core.Catalog.Validation.PhysicalSchema.Tables
{
    using Validation;
    using System.Xml.Linq;
    using Helpers;

    internal class LookupTableValidator : NamedElementValidator
    {
        public LookupTableValidator()
        {
        }

        public override bool Validate(CatalogXmlValidator catalogValidator, XElement element)
        {
            return base.Validate(catalogValidator, element);
        }
    }
}
