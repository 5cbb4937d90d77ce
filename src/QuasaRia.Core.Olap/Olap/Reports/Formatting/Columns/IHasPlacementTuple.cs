/*
 * Gives read and write access to an object's placement OlapTuple.
 */
using QuasaRia.Core.Olap.Elements.Tuples;

namespace QuasaRia.Core.Olap.Reports.Formatting.Columns
{
    public interface IHasPlacementTuple
    {
        OlapTuple PlacementTuple { get; set; }
    }
}
