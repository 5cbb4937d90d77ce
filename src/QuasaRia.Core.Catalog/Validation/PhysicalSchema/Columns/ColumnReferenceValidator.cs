/*
 * Column references use the named-element checks with nothing added.
 */
namespace QuasaRia.Core.Catalog.Validation.PhysicalSchema.Columns
{
    using Helpers;

    internal class ColumnReferenceValidator : NamedElementValidator
    {
        public ColumnReferenceValidator()
        {
        }
    }
}
