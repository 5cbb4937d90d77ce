/*
 * Column width modes with Description display text; Auto, the first member, is the default.
 */
using System.ComponentModel;

namespace QuasaRia.UI.WPF.ViewModels.Formatting.Columns
{
    public enum ColumnWidthSetting
    {
        [Description("Auto")]
        Auto,

        [Description("Fixed Width")]
        FixedWidth
    }
}
