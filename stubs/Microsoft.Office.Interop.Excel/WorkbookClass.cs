// Stand-in for Microsoft.Office.Interop.Excel.WorkbookClass: an in-memory workbook.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// A workbook of an <see cref="ApplicationClass"/>: its worksheets (added before the active one,
    /// as Excel does), active sheet and window.
    /// </summary>
    public class WorkbookClass : Workbook, Sheets
    {
        private readonly ApplicationClass application;
        private readonly List<WorksheetClass> sheets = new List<WorksheetClass>();
        private int createdSheets;

        internal WorkbookClass(ApplicationClass application, string name)
        {
            this.application = application;
            this.Name = name;
            this.Window = new WindowClass(this);
            var first = new WorksheetClass(this, "Sheet" + ++this.createdSheets);
            this.sheets.Add(first);
            this.ActiveSheet = first;
        }

        public Application Application => this.application;

        public string Name { get; }

        public string Path => string.Empty;

        public Sheets Sheets => this;

        public Sheets Worksheets => this;

        public Worksheet ActiveSheet { get; internal set; }

        internal Window Window { get; }

        int Sheets.Count => this.sheets.Count;

        object Sheets.this[object Index] => this.Sheet(Index);

        /// <summary>
        /// The in-memory workbook has no file format to write.
        /// </summary>
        public void SaveCopyAs(object Filename)
        {
            throw new COMException("The in-memory workbook cannot be saved to " + Filename + ".");
        }

        Worksheet Sheets.Add(object Before, object After)
        {
            var sheet = new WorksheetClass(this, "Sheet" + ++this.createdSheets);
            int position = After is WorksheetClass after
                ? this.sheets.IndexOf(after) + 1
                : this.sheets.IndexOf((Before as WorksheetClass) ?? (WorksheetClass)this.ActiveSheet);
            this.sheets.Insert(position, sheet);
            this.application.OnNewSheet(this, sheet);
            sheet.Activate();
            return sheet;
        }

        IEnumerator IEnumerable.GetEnumerator() => this.sheets.ToArray().GetEnumerator();

        /// <summary>
        /// Returns the sheet at the 1-based position or with the name (in any case).
        /// </summary>
        internal WorksheetClass Sheet(object index)
        {
            WorksheetClass sheet = index is string name
                ? this.sheets.FirstOrDefault(s => string.Equals(s.Name, name, System.StringComparison.OrdinalIgnoreCase))
                : this.sheets.ElementAtOrDefault(System.Convert.ToInt32(index) - 1);
            return sheet ?? throw new COMException("Invalid index.");
        }

        /// <summary>
        /// Removes the sheet; Excel keeps at least one sheet in a workbook.
        /// </summary>
        internal void Remove(WorksheetClass sheet)
        {
            if (this.sheets.Count == 1)
            {
                throw new COMException("A workbook must contain at least one visible worksheet.");
            }
            this.sheets.Remove(sheet);
            if (this.ActiveSheet == sheet)
            {
                this.sheets[0].Activate();
            }
        }
    }
}
