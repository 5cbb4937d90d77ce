/*
 * Exposes a Dimension that callers can both read and replace.
 */
namespace QuasaRia.Core.Olap.Elements.Dimensions
{
    public interface IHasSettableDimension
    {
        Dimension Dimension { get; set; }
    }
}
