// Stand-in for Microsoft.Office.Interop.Excel.Range.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// A cell or block of cells of a worksheet. Positions are 1-based.
    /// </summary>
    public interface Range
    {
        Worksheet Worksheet { get; }

        /// <summary>
        /// Returns a cell relative to the range's top-left cell (<c>[row, column]</c>), rows
        /// (<c>["4:9"]</c>), an address (<c>["B2"]</c>) or, given two cells, the range between them.
        /// </summary>
        Range this[object RowIndex, object ColumnIndex = null] { get; }

        Range Cells { get; }

        Range Rows { get; }

        Range Columns { get; }

        Range EntireRow { get; }

        Range EntireColumn { get; }

        int Row { get; }

        int Column { get; }

        /// <summary>
        /// Gets or sets the value: one value for one cell, a two-dimensional array (from 1) for
        /// more; setting an array fills the cells from it.
        /// </summary>
        object Value { get; set; }

        object Value2 { get; set; }

        object Formula { get; set; }

        object Text { get; }

        object NumberFormat { get; set; }

        object WrapText { get; set; }

        object MergeCells { get; set; }

        object Locked { get; set; }

        object RowHeight { get; set; }

        object ColumnWidth { get; set; }

        object Height { get; }

        object OutlineLevel { get; set; }

        bool ShowDetail { get; set; }

        object HorizontalAlignment { get; set; }

        object VerticalAlignment { get; set; }

        Font Font { get; }

        Interior Interior { get; }

        Borders Borders { get; }

        FormatConditions FormatConditions { get; }

        object Clear();

        object AutoFit();

        void UnMerge();

        object Group(object Start = null, object End = null, object By = null, object Periods = null);

        object ClearOutline();

        /// <summary>
        /// Selects the range on the active sheet; its top-left cell becomes the active cell.
        /// </summary>
        object Select();
    }
}
