// Stand-in for Microsoft.Office.Interop.Excel.WorksheetClass: an in-memory worksheet.
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// A worksheet of a <see cref="WorkbookClass"/>, holding the cells that have content.
    /// </summary>
    public class WorksheetClass : Worksheet
    {
        internal const int MaxRows = 1048576;
        internal const int MaxColumns = 16384;

        private readonly WorkbookClass workbook;
        private string password;

        internal WorksheetClass(WorkbookClass workbook, string name)
        {
            this.workbook = workbook;
            this.Name = name;
            this.ActiveCell = new RangeClass(this, 1, 1, 1, 1);
        }

        public Application Application => this.workbook.Application;

        public string Name { get; set; }

        public XlSheetVisibility Visible { get; set; } = XlSheetVisibility.xlSheetVisible;

        public Range Cells => new RangeClass(this, 1, 1, MaxRows, MaxColumns);

        public Range Rows => new RangeClass(this, 1, 1, MaxRows, MaxColumns, RangeClass.Kind.Rows);

        public Range Range => this.Cells;

        public Outline Outline { get; } = new OutlineClass();

        public Hyperlinks Hyperlinks { get; } = new HyperlinksClass();

        internal Dictionary<(int Row, int Column), Cell> CellData { get; } = new Dictionary<(int Row, int Column), Cell>();

        /// <summary>
        /// Gets the formats set on blocks of cells, in the order they were set: a cell has the last
        /// value set under a name on a block holding it since a block holding it was cleared.
        /// </summary>
        internal List<Format> Formats { get; } = new List<Format>();

        /// <summary>
        /// Gets the values set per row (height, outline level, detail shown) or per column (width), by name and number.
        /// </summary>
        internal Dictionary<(string Name, int Index), object> LineFormats { get; } = new Dictionary<(string Name, int Index), object>();

        /// <summary>
        /// Gets or sets the sheet's active cell: A1 until a range of the sheet is selected.
        /// </summary>
        internal Range ActiveCell { get; set; }

        public Range get_Range(object Cell1, object Cell2 = null) => this.Cells[Cell1, Cell2];

        public void Activate()
        {
            Worksheet previous = this.workbook.ActiveSheet;
            this.workbook.ActiveSheet = this;
            if (previous != this && this.workbook.Application.ActiveWorkbook == this.workbook)
            {
                ((ApplicationClass)this.workbook.Application).OnSheetActivate(this);
            }
        }

        public void Delete()
        {
            this.workbook.Remove(this);
        }

        public void Protect(object Password = null, object DrawingObjects = null, object Contents = null, object Scenarios = null, object UserInterfaceOnly = null, object AllowFormattingCells = null, object AllowFormattingColumns = null, object AllowFormattingRows = null)
        {
            this.password = (Password as string) ?? string.Empty;
        }

        /// <summary>
        /// Removes the protection; a wrong password is refused as Excel does.
        /// </summary>
        public void Unprotect(object Password = null)
        {
            if (this.password != null && this.password != ((Password as string) ?? string.Empty))
            {
                throw new COMException("The password you supplied is not correct.");
            }
            this.password = null;
        }

        /// <summary>
        /// The content of one cell.
        /// </summary>
        internal class Cell
        {
            public object Value;
            public string Formula;
            public object NumberFormat;
        }

        /// <summary>
        /// A format value set on a block of cells; a null name marks the block cleared.
        /// </summary>
        internal class Format
        {
            public Format(RangeClass block, string name, object value)
            {
                this.Block = block;
                this.Name = name;
                this.Value = value;
            }

            public RangeClass Block { get; }

            public string Name { get; }

            public object Value { get; }
        }
    }
}
