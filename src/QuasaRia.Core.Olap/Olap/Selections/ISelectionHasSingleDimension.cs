/*
 * A selection tied to a single Dimension.
 */
using QuasaRia.Core.Olap.Elements.Dimensions;

namespace QuasaRia.Core.Olap.Selections
{
    public interface ISelectionHasSingleDimension : ISelection
    {
        Dimension Dimension { get; }
    }
}
