/*
 * Vertical alignment choices; Inherit is zero, the value of an unset field.
 */
namespace QuasaRia.Core.Olap.Reports.Formatting.Alignment
{
    public enum VerticalAlignment
    {
        Inherit,
        Top,
        Center,
        Bottom
    }
}
