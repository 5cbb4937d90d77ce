/*
 * Names the six kinds of node a hierarchy can hold.
 */
namespace QuasaRia.Core.Olap.Elements.Hierarchies
{
    public enum HierarchyNodeType
    {
        Aggregation,
        Calculated,
        Leaf,
        Range,
        Wild,
        Label,
    }
}
