/*
 * Border line thickness; Inherit is zero and differs from None.
 */
namespace QuasaRia.Core.Olap.Reports.Formatting.Borders
{
    public enum BorderLineWeight
    {
        Inherit,
        None,
        Thin,
        Medium,
        Thick
    }
}
