// Stand-in for Microsoft.Office.Interop.Excel.Worksheet and _Worksheet.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// A worksheet's members (the interface Worksheet extends).
    /// </summary>
    public interface _Worksheet
    {
        Application Application { get; }

        string Name { get; set; }

        XlSheetVisibility Visible { get; set; }

        /// <summary>
        /// Gets all the cells of the sheet; <c>Cells[row, column]</c> is one cell.
        /// </summary>
        Range Cells { get; }

        /// <summary>
        /// Gets all the rows of the sheet; <c>Rows[row]</c> or <c>Rows["4:9"]</c> picks rows.
        /// </summary>
        Range Rows { get; }

        /// <summary>
        /// Gets the sheet's cells: <c>Range[cell1, cell2]</c> is the range between two cells and
        /// <c>Range["A1"]</c> the range with that address.
        /// </summary>
        Range Range { get; }

        Outline Outline { get; }

        Hyperlinks Hyperlinks { get; }

        /// <summary>
        /// Returns the range between two cells, or the range with the address given as Cell1.
        /// </summary>
        Range get_Range(object Cell1, object Cell2 = null);

        void Activate();

        void Delete();

        void Protect(object Password = null, object DrawingObjects = null, object Contents = null, object Scenarios = null, object UserInterfaceOnly = null, object AllowFormattingCells = null, object AllowFormattingColumns = null, object AllowFormattingRows = null);

        void Unprotect(object Password = null);
    }

    /// <summary>
    /// A worksheet.
    /// </summary>
    public interface Worksheet : _Worksheet
    {
    }
}
