/*
 * Adds no behaviour of its own; it is a common base that gives dimension validators the
 * named-element check.
 */
using QuasaRia.Core.Catalog.Validation.Helpers;

namespace QuasaRia.Core.Catalog.Validation.Dimensions
{
    internal class DimensionValidator : NamedElementValidator
    {

    }
}
