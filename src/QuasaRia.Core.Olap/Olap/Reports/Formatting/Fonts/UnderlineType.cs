/*
 * Underline choices with Description labels; Inherit is zero, so an unset field reads as Inherit,
 * not None.
 */
using System.ComponentModel;

namespace QuasaRia.Core.Olap.Reports.Formatting.Fonts
{
    public enum UnderlineType
    {
        [Description("Inherit")] Inherit,
        [Description("None")] None,
        [Description("Single")] Single,
        [Description("Single Accounting")] SingleAccounting,
        [Description("Double Accounting")] DoubleAccounting
    }
}
