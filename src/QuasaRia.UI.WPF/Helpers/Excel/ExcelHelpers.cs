/*
 * Manages a very hidden metadata worksheet inside an Excel workbook, and exports report results or
 * statistics tabs to a new workbook that is opened from a temporary file. The metadata helpers
 * find the sheet by its fixed name and release the COM references they fetch. Both export paths
 * write into a NonVstoExcelApplication with screen updating off. They then pass it to
 * WriteToFileOpenReadOnlyAndDelete, which writes a read-only .xlsx copy, launches it and schedules
 * its deletion after a configured delay.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Engine;
using QuasaRia.Core.Exceptions;
using QuasaRia.Core.Helpers.Excel;
using QuasaRia.Core.Helpers.Excel.Wrappers;
using QuasaRia.Core.IO;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Olap.Reports.Formatting;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.Core.Settings;
using QuasaRia.UI.WPF.Helpers.Excel.Vsto;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Drawing = System.Drawing;
using VSTOContrib.Core.Extensions;

namespace QuasaRia.UI.WPF.Helpers.Excel
{
    public class ExcelHelpers
    {

        public const string MetadataSheetName = "QuasaRiaMetadataSheet";

        /// <summary>
        /// Scans the sheets in order and returns the first whose name matches exactly, or null if
        /// none does; the caller owns the returned COM reference.
        /// </summary>
        public static Worksheet GetMetadataSheet(Workbook workbook)
        {
            foreach (Worksheet worksheet in workbook.Worksheets)
            {
                if (worksheet.Name == MetadataSheetName)
                {
                    return worksheet;
                }
            }
            return null;
        }

        /// <summary>
        /// False for a null workbook or a missing sheet; a found sheet is released at once because
        /// only its existence matters here.
        /// </summary>
        public static bool HasMetaDataWorksheet(Workbook workbook)
        {
            bool result = false;

            if (workbook != null)
            {
                Worksheet metadataSheet = GetMetadataSheet(workbook);
                if (metadataSheet != null)
                {
                    result = true;
                    metadataSheet.ReleaseComObject();
                }
            }

            return result;
        }

        /// <summary>
        /// Very hidden means Excel's own Unhide command cannot show the sheet; the returned sheet
        /// is the caller's to release, and Excel rejects a second sheet with the same name.
        /// </summary>
        public static Worksheet CreateMetadataSheet(Workbook workbook)
        {
            var newSheet = workbook.Worksheets.Add();

            newSheet.Name = MetadataSheetName;
            newSheet.Visible = XlSheetVisibility.xlSheetVeryHidden;

            return newSheet;
        }

        /// <summary>
        /// Returns null on success or when no metadata sheet exists, or a logged error message
        /// after a COMException; the sheet is released on both paths.
        /// </summary>
        public static string ShowMetadataWorksheet(Workbook workbook)
        {
            var errorOccurred = (string)null;
            Worksheet metadataSheet = GetMetadataSheet(workbook);
            try
            {
                if (metadataSheet != null)
                {
                    metadataSheet.Visible = XlSheetVisibility.xlSheetVisible;
                }
            }
            catch (COMException e)
            {
                errorOccurred = "The QuasaRia metadata worksheet could not be made visible due to an issue with Excel.";
                IocContainer.Instance.Get<IOldLogger>().Error<ExcelHelpers>(errorOccurred, e);
            }

            if (metadataSheet != null)
            {
                metadataSheet.ReleaseComObject();
            }

            return errorOccurred;
        }

        public static void DeleteMetadataWorksheet(Workbook workbook)
        {
            // Both references are wrapped for COM cleanup, so they are released when the using
            // blocks end even if deletion throws.
            using (var application = workbook.Application.WithComCleanup())
            using (var metadataSheet = GetMetadataSheet(workbook)?.WithComCleanup())
            {
                if (metadataSheet != null)
                {
                    try
                    {
                        Worksheet metadataSheetValue = metadataSheet.Resource;
                        // Captured before the metadata sheet is activated, so the previous sheet
                        // can be made active again afterwards.
                        Worksheet activeSheet = workbook.ActiveSheet;

                        // Suppresses Excel's delete-confirmation prompt, which would otherwise
                        // block the Delete call; the finally turns alerts back on even if a step
                        // throws.
                        application.Resource.DisplayAlerts = false;
                        metadataSheetValue.Activate();
                        metadataSheetValue.Cells.Clear();
                        metadataSheetValue.Visible = XlSheetVisibility.xlSheetHidden;
                        metadataSheetValue.Delete();

                        if (activeSheet != null)
                        {
                            activeSheet.Activate();
                        }
                    }
                    finally
                    {
                        application.Resource.DisplayAlerts = true;
                    }
                }
            }
        }

        /// <summary>
        /// ExcelInterop.WriteResults does the writing with the caller's progress callback; screen
        /// updating is restored in finally before the wrapper is disposed.
        /// </summary>
        public static void ExportToExcel(IEnumerable<ReportResults> results, Action<int, string> progressCallBack)
        {
            using (var excel = new Core.Helpers.Excel.Wrappers.NonVsto.NonVstoExcelApplication())
            {
                try
                {
                    excel.SetScreenUpdating(false);
                    ExcelInterop.WriteResults(results, progressCallBack, excel);
                    WriteToFileOpenReadOnlyAndDelete(excel);
                }
                finally
                {
                    excel.SetScreenUpdating(true);
                }
            }
        }

        /// <summary>
        /// Returns null when the depth fits within MaxExcelOutlineDepth, otherwise a warning that
        /// the data is exported without grouping.
        /// </summary>
        public static string CheckHierarchyDepth(OlapReport report)
        {
            string result = null;

            int hierarchyDepth = ExcelInterop.HierarchyDepth(report);
            if(hierarchyDepth > ExcelInterop.MaxExcelOutlineDepth)
            {
                result = string.Format("The hierarchy depth ({0}) in the results for report '{1}' exceeds the maximum supported by Excel ({2}). ", hierarchyDepth, report.Name, ExcelInterop.MaxExcelOutlineDepth) +
                    "The data will still be exported however the grouping will not be applied.";
            }
            return result;
        }

        public static void ExportToExcel(IEnumerable<ReportStatisticsTab> results, Action<int, string> progressCallBack)
        {
            using (var application = new Core.Helpers.Excel.Wrappers.NonVsto.NonVstoExcelApplication())
            {
                try
                {
                    application.SetScreenUpdating(false);

                    // Copied to a list so it can be reversed when AddWorksheetIsReversed is set;
                    // the progress index i then counts positions in the reversed order.
                    var resultsList = new List<ReportStatisticsTab>(results);
                    if (application.AddWorksheetIsReversed)
                        resultsList.Reverse();

                    for (int i = 0; i < resultsList.Count; ++i)
                    {
                        var tab = resultsList[i];
                        progressCallBack(i, tab.WorksheetName);
                        using (var worksheet = application.Workbook.AddWorksheet(tab.WorksheetName))
                        {
                            object[,] dataArray = ReportStatisticsTabToTwoDimensionArray(tab);
                            int numRows = dataArray.GetLength(0);
                            int numCols = dataArray.GetLength(1);
                            // Points are (row, column) and 1-based. For 3 statistics and 4 labels
                            // the array is 4 by 4, so data spans (1,1) to (4,4) and the header
                            // range (1,1) to (1,4) is bolded.
                            Drawing.Point dataTopLeft = new Drawing.Point(1, 1);
                            Drawing.Point headerLeft = new Drawing.Point(1, numCols);
                            Drawing.Point dataBottomRight = new Drawing.Point(numRows, headerLeft.Y);
                            worksheet.WriteReportData(dataArray, dataTopLeft, dataBottomRight);

                            for (int c = 1; c <= numCols; ++c)
                            {
                                worksheet.AutoFitColumn(c);
                            }

                            var format = new FormatStyle();
                            format.Font.FontStyle = Core.Olap.Reports.Formatting.Fonts.FontStyle.Bold;
                            worksheet.Range(dataTopLeft, headerLeft).ApplyFormat(format);

                        }
                    }

                    WriteToFileOpenReadOnlyAndDelete(application);
                }
                finally
                {
                    application.SetScreenUpdating(true);
                }
            }
        }

        /// <summary>
        /// A write failure becomes a QuasaRiaException naming the path; a launch failure clears
        /// openSuccess, so the file is kept for manual opening.
        /// </summary>
        private static void WriteToFileOpenReadOnlyAndDelete(Core.Helpers.Excel.Wrappers.NonVsto.NonVstoExcelApplication application)
        {
            bool openSuccess = true;

            IFile file = IocContainer.Instance.Get<IFile>();

            int delay = GetExcelExportTempFileDeleteDelaySetting();

            string filename = null;
            try
            {
                try
                {
                    // GetTempFileName creates an empty file, which is renamed to an .xlsx path;
                    // the read-only attribute makes the launched copy open read-only.
                    var tempName = file.GetTempFileName();
                    filename = tempName + ".xlsx";

                    file.Move(tempName, filename);
                    byte[] bytes = application.ToByteArray();
                    file.WriteAllBytes(filename, bytes);
                    file.SetAttributesReadOnly(filename);
                }
                catch (Exception e)
                {
                    throw new QuasaRiaException("An error occurred while writing the Excel workbook: " + filename, e);
                }

                try
                {
                    Process.Start(filename);
                }
                catch (Exception e)
                {
                    openSuccess = false;
                    throw new QuasaRiaException("An error occurred while opening the Excel workbook: " + filename +
                        ".  The workbook should still exist and can be opened manually.", e);
                }
            }
            finally
            {
                // Also runs when writing failed after the rename, so a partial file is still
                // scheduled for deletion; it is skipped only when no name was produced, the launch
                // failed, or the delay is zero.
                if (openSuccess && filename != null && delay > 0)
                {
                    // Fire-and-forget: the read-only flag is cleared because a read-only file
                    // cannot be deleted, and any deletion error is swallowed.
                    _ = Task.Run(async () =>
                      {
                          await Task.Delay(delay);
                          try
                          {
                              file.SetAttributesNormal(filename);
                              file.Delete(filename);
                          }
                          catch { }
                      });
                }
            }
        }

        /// <summary>
        /// Seconds are clamped to 0..120 and converted to milliseconds: the default of 10000 clamps
        /// to 120 and gives 120000 ms, a setting of 30 gives 30000, and a negative value gives 0,
        /// which turns deletion off.
        /// </summary>
        private static int GetExcelExportTempFileDeleteDelaySetting() =>
            Math.Min(Math.Max(IocContainer.Instance.Get<IAppSettings>().Get<int>("ExcelExportTempFileDeleteDelaySeconds", 10000), 0), 120) * 1000;

        /// <summary>
        /// Row 0 holds the header labels and row r+1 holds statistic r, so an empty list yields
        /// only a header row. The header labels set the column count, so each statistic must supply
        /// at least that many values, and any extra values are dropped.
        /// </summary>
        private static object[,] ReportStatisticsTabToTwoDimensionArray(ReportStatisticsTab statsTab)
        {
            object[] headerLabels = statsTab.HeaderStatistic.HeaderLabels();

            int numRows = statsTab.Statistics.Count();
            int numCols = headerLabels.Count();
            object[,] dataArray = new object[numRows + 1, numCols];

            //write headers
            for (int col = 0; col < numCols; ++col)
            {
                dataArray[0,col] = headerLabels[col];
            }
            
            //write data
            for(int row = 0; row < numRows; ++row)
            {
                var colObjects = statsTab.Statistics.ElementAt(row).ToColumnArray();

                for (int col = 0; col < numCols; ++col)
                {
                    dataArray[row + 1, col] = colObjects[col];
                }
            }

            return dataArray;
        }
    }
}
