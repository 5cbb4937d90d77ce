/*
 * Exposes a read-only Dimension; IHasSettableDimension is its writable counterpart.
 */
namespace QuasaRia.Core.Olap.Elements.Dimensions
{
    public interface IHasDimension
    {
        Dimension Dimension { get; }
    }
}
