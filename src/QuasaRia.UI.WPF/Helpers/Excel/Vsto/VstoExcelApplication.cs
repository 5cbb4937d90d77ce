/*
 * Starts an invisible Excel instance, adds one workbook and exposes it through a
 * VstoWorkbookWrapper. If the new workbook has a single default sheet, that sheet is renamed to a
 * placeholder so DeleteInitialWorksheet can remove it once real sheets exist. ToByteArray
 * serialises the workbook through a temporary copy. Dispose releases the workbook wrapper, then
 * the application wrapper, and does so only once.
 */
using QuasaRia.Core.Helpers.Excel.Wrappers;
using System.Runtime.InteropServices;
using QuasaRia.Core.Helpers.Excel;
using VSTOContrib.Core.Extensions;
using QuasaRia.Core.Reports.Olap;

namespace QuasaRia.UI.WPF.Helpers.Excel.Vsto
{
    using Excel = Microsoft.Office.Interop.Excel;

    public partial class VstoExcelApplication : VstoComObjectWrapper, IExcelApplication
    {
        public const string InitialWorksheetName = "FC__DeleteMe__FC";
        private ComObjectWrapper<Excel.Workbook> workbook;
        private VstoWorkbookWrapper workbookWrapper;

        public IExcelWorkbook Workbook => workbookWrapper;

        //In the Excel OM seems that we need to reverse the list of TAB names passed
        //to the workbook or they will end up in the wrong sequence in the workbook.
        public bool AddWorksheetIsReversed => true;

        private bool disposed = false;
        private ComObjectWrapper<Excel.Application> excelAppWrapper;

        public VstoExcelApplication()
        {
            excelAppWrapper = new Excel.Application().WithComCleanup();
            Excel.Application excelApp = excelAppWrapper.Resource;
            excelApp.Visible = false;

            using (var workbooks = excelApp.Workbooks.WithComCleanup())
            {
                // The Workbooks collection is released when the block ends, while the new workbook
                // stays in a field for the lifetime of this object.
                workbook = workbooks.Resource.Add().WithComCleanup();
                using (var sheets = workbook.Resource.Sheets.WithComCleanup())
                {
                    // With any other sheet count no placeholder is named, and
                    // DeleteInitialWorksheet then finds nothing to delete.
                    if(sheets.Resource.Count == 1)
                    {
                        using (var firstSheet = ((Excel.Worksheet)sheets.Resource[1]).WithComCleanup())
                        {
                            firstSheet.Resource.Name = InitialWorksheetName;
                        }
                    }
                }
                workbookWrapper = new VstoWorkbookWrapper(workbook);
            }
        }

        public void SetScreenUpdating(bool value)
        {
            excelAppWrapper.Resource.ScreenUpdating = value;
        }

        public void DeleteInitialWorksheet()
        {
            try
            {
                // Alerts are switched off so Excel deletes without a confirmation prompt, and
                // restored in finally; the loop stops after the first sheet carrying the
                // placeholder name.
                excelAppWrapper.Resource.DisplayAlerts = false;
                using (var sheets = workbook.Resource.Sheets.WithComCleanup())
                {
                    bool deletedSheet = false;
                    for (int i = 1; !deletedSheet && i <= sheets.Resource.Count; ++i)
                    {
                        using (var sheet = ((Excel.Worksheet)sheets.Resource[i]).WithComCleanup())
                        {
                            if (sheet.Resource.Name == InitialWorksheetName)
                            {
                                sheet.Resource.Delete();
                                deletedSheet = true;
                            }
                        }
                    }
                }
            }
            finally
            {
                excelAppWrapper.Resource.DisplayAlerts = true;
            }
        }

        /// <summary>
        /// The workbook as xlsx file bytes, saved through a copy in a temporary file.
        /// </summary>
        public byte[] ToByteArray()
        {
            // A GUID file name avoids collisions in the shared temp folder. SaveCopyAs leaves the
            // open workbook's own path unchanged, and the finally deletes the copy even if reading
            // it fails.
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid() + ".xlsx");
            try
            {
                workbook.Resource.SaveCopyAs(path);
                return System.IO.File.ReadAllBytes(path);
            }
            finally
            {
                System.IO.File.Delete(path);
            }
        }

        public void Dispose()
        {
            if (!disposed)
            {
                workbookWrapper.Dispose();
                excelAppWrapper.Dispose();
                disposed = true;
            }
        }

        /// <summary>
        /// Hands the hidden instance to the user, visible and maximized.
        /// </summary>
        public void Show()
        {
            var excelApp = excelAppWrapper.Resource;
            excelApp.Visible = true;
            excelApp.WindowState = Excel.XlWindowState.xlMaximized;
        }
    }
}
