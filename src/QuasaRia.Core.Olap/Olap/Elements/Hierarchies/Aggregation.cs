/*
 * Names the aggregate operations that code can select, plus None.
 */
namespace QuasaRia.Core.Olap.Elements.Hierarchies
{
    public enum Aggregation
    {
        None,
        Sum,
        Max,
        Min,
        Count,
        Average
    }
}
