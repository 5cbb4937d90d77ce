/*
 * Row height modes that mirror the column width modes; Auto is 0 and is the default.
 */
using System.ComponentModel;

namespace QuasaRia.UI.WPF.ViewModels.Formatting.Rows
{
    public enum RowHeightSetting
    {
        [Description("Auto")]
        Auto,

        [Description("Fixed Height")]
        FixedHeight
    }
}
