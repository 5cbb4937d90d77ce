// Stand-in for Microsoft.Office.Interop.Excel.ApplicationClass: a plain in-memory Excel application.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// An Excel application held in memory: workbooks with worksheets of cells holding values,
    /// formulas (kept, not calculated) and formatting. While <see cref="EnableEvents"/> is on it
    /// raises WorkbookActivate, WorkbookDeactivate, WorkbookNewSheet, SheetActivate and
    /// SheetSelectionChange; nothing opens, saves or closes a workbook, so those events never come.
    /// </summary>
    public class ApplicationClass : Application, Workbooks
    {
        private readonly List<WorkbookClass> workbooks = new List<WorkbookClass>();
        private int createdWorkbooks;

        public event AppEvents_WorkbookOpenEventHandler WorkbookOpen;

        public event AppEvents_WorkbookActivateEventHandler WorkbookActivate;

        public event AppEvents_WorkbookDeactivateEventHandler WorkbookDeactivate;

        public event AppEvents_WorkbookBeforeSaveEventHandler WorkbookBeforeSave;

        public event AppEvents_WorkbookAfterSaveEventHandler WorkbookAfterSave;

        public event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;

        public event AppEvents_WorkbookNewSheetEventHandler WorkbookNewSheet;

        public event AppEvents_SheetActivateEventHandler SheetActivate;

        public event AppEvents_SheetSelectionChangeEventHandler SheetSelectionChange;

        public Workbooks Workbooks => this;

        public Workbook ActiveWorkbook { get; private set; }

        public Worksheet ActiveSheet => this.ActiveWorkbook?.ActiveSheet;

        public Window ActiveWindow => ((WorkbookClass)this.ActiveWorkbook)?.Window;

        public Range ActiveCell => ((WorksheetClass)this.ActiveSheet)?.ActiveCell;

        public string Caption => "Excel";

        public bool Visible { get; set; }

        public bool ScreenUpdating { get; set; } = true;

        public bool DisplayAlerts { get; set; } = true;

        public bool Interactive { get; set; } = true;

        public bool EnableEvents { get; set; } = true;

        public XlCalculation Calculation { get; set; } = XlCalculation.xlCalculationAutomatic;

        public XlMousePointer Cursor { get; set; } = XlMousePointer.xlDefault;

        public XlWindowState WindowState { get; set; }

        Workbook Workbooks.Add(object Template)
        {
            var workbook = new WorkbookClass(this, "Book" + ++this.createdWorkbooks);
            this.workbooks.Add(workbook);
            this.Activate(workbook);
            return workbook;
        }

        IEnumerator IEnumerable.GetEnumerator() => this.workbooks.ToArray().GetEnumerator();

        /// <summary>
        /// Makes the workbook the active one, raising WorkbookDeactivate and WorkbookActivate.
        /// </summary>
        internal void Activate(WorkbookClass workbook)
        {
            Workbook previous = this.ActiveWorkbook;
            if (previous != workbook)
            {
                this.ActiveWorkbook = workbook;
                if (previous != null && this.EnableEvents)
                {
                    this.WorkbookDeactivate?.Invoke(previous);
                }
                if (this.EnableEvents)
                {
                    this.WorkbookActivate?.Invoke(workbook);
                }
            }
        }

        internal void OnNewSheet(WorkbookClass workbook, WorksheetClass sheet)
        {
            if (this.EnableEvents)
            {
                this.WorkbookNewSheet?.Invoke(workbook, sheet);
            }
        }

        internal void OnSheetSelectionChange(WorksheetClass sheet, Range target)
        {
            if (this.EnableEvents)
            {
                this.SheetSelectionChange?.Invoke(sheet, target);
            }
        }

        internal void OnSheetActivate(WorksheetClass sheet)
        {
            if (this.EnableEvents)
            {
                this.SheetActivate?.Invoke(sheet);
            }
        }
    }
}
