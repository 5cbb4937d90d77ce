/*
 * Chooses whether a hierarchy starts out expanded or collapsed.
 */
namespace QuasaRia.Core.Olap.Elements.Hierarchies
{
    public enum DefaultExpandCollapseBehavior
    {
        Expanded,
        Collapsed
    }
}
