/*
 * Areas that a default format can target, each with a Description label. Four total-related
 * entries are marked Obsolete, so code that uses them gets a warning, but they keep their places,
 * so DefaultColumnHeader keeps the value 7 and PlanningInput 8.
 */
using System;
using System.ComponentModel;

namespace QuasaRia.Core.Olap.Reports.Formatting.Defaults
{
    public enum DefaultFormatType
    {
        [Description("All Columns")]
        Column,
        [Description("Label Columns")]
        LabelColumn,
        [Description("Value Columns")]
        ValueColumn,
        [Obsolete("Default formats for totals are no longer implemented")]
        [Description("Subtotal Rows")]
        Subtotal,
        [Obsolete("Default formats for totals are no longer implemented")]
        [Description("Grand Total Row")]
        GrandTotal,
        [Obsolete("Default formats for totals are no longer implemented")]
        [Description("Subtotal Column")]
        SubtotalColumn,
        [Obsolete("Default formats for totals are no longer implemented")]
        [Description("Grand Total Column")]
        GrandTotalColumn,
        [Description("Column Headers")]
        DefaultColumnHeader,
        [Description("Planning Input Cells")]
        PlanningInput

    }
}
