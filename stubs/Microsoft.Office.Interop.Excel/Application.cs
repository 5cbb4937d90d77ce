// Stand-in for Microsoft.Office.Interop.Excel.Application (the Excel application object and its events).
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The Excel application: its workbooks, the active window, workbook and sheet, its settings and
    /// the events it raises. <c>new Application()</c> creates the in-memory <see cref="ApplicationClass"/>.
    /// </summary>
    [ComImport]
    [Guid("000208D5-0000-0000-C000-000000000046")]
    [CoClass(typeof(ApplicationClass))]
    public interface Application
    {
        Workbooks Workbooks { get; }

        Workbook ActiveWorkbook { get; }

        Worksheet ActiveSheet { get; }

        Window ActiveWindow { get; }

        Range ActiveCell { get; }

        string Caption { get; }

        bool Visible { get; set; }

        bool ScreenUpdating { get; set; }

        bool DisplayAlerts { get; set; }

        bool Interactive { get; set; }

        bool EnableEvents { get; set; }

        XlCalculation Calculation { get; set; }

        XlMousePointer Cursor { get; set; }

        XlWindowState WindowState { get; set; }

        event AppEvents_WorkbookOpenEventHandler WorkbookOpen;

        event AppEvents_WorkbookActivateEventHandler WorkbookActivate;

        event AppEvents_WorkbookDeactivateEventHandler WorkbookDeactivate;

        event AppEvents_WorkbookBeforeSaveEventHandler WorkbookBeforeSave;

        event AppEvents_WorkbookAfterSaveEventHandler WorkbookAfterSave;

        event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;

        event AppEvents_WorkbookNewSheetEventHandler WorkbookNewSheet;

        event AppEvents_SheetActivateEventHandler SheetActivate;

        event AppEvents_SheetSelectionChangeEventHandler SheetSelectionChange;
    }
}
