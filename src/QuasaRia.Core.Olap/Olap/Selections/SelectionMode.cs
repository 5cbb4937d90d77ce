/*
 * Single or multiple selection; Multiple is zero, so unset fields read as Multiple.
 */
namespace QuasaRia.Core.Olap.Selections
{
    public enum SelectionMode
    {
        Multiple,
        Single
    }
}
