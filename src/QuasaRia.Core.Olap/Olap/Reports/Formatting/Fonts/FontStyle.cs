/*
 * Font weight and slant choices with Description labels; Inherit is zero and so the default.
 */
using System.ComponentModel;

namespace QuasaRia.Core.Olap.Reports.Formatting.Fonts
{
    public enum FontStyle
    {
        [Description("Inherit")] Inherit,
        [Description("Regular")] Regular,
        [Description("Italic")] Italic,
        [Description("Bold")] Bold,
        [Description("Bold Italic")] BoldItalic
    }
}
