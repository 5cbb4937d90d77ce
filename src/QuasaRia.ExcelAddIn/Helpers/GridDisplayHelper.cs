/*
 * Writes OLAP query results into a worksheet at a report's location, and clears the cells a report
 * occupied when it is removed or before it is drawn again. Every public operation runs inside
 * ExecuteSafelyWithRetries, which reruns the whole action once a second for as long as it throws a
 * COMException, so each action must be safe to repeat from the start. Range builds a COM-wrapped
 * range from two corner points, and ClearRange resets that range's merging, contents, row height
 * and outlining. DisplayResultsOnGrid stores the area it wrote on the report location, and
 * ClearPreviousResults checks that area before it clears.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using QuasaRia.Core.Helpers.Excel;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.UI.WPF.Helpers.Excel.Vsto;
using QuasaRia.Excel.AddIn.Models;
using QuasaRia.Excel.AddIn.ViewModels;
using Microsoft.Extensions.Logging;
using Microsoft.Office.Interop.Excel;
using VSTOContrib.Core.Extensions;
using Action = System.Action;
using Point = System.Drawing.Point;

namespace QuasaRia.Excel.AddIn.Helpers
{
    public class GridDisplayHelper
    {
        /// <summary>
        /// Row height in points applied to rows after they are cleared.
        /// </summary>
        private const double DefaultExcelRowHeight = 14.5;

        public void DisplayResultsOnGrid(OlapQueryResult results, ExcelReportViewModel reportModel, Worksheet worksheet)
        {
            this.ExecuteSafelyWithRetries(() =>
            {
                ILogger logger = IocContainer.Instance.Get<ILogger<GridDisplayHelper>>();
                logger.LogDebug("Rendering report results: " + reportModel.Report.Name + ".");

                var reportLocation = reportModel.ReportLocation;
                var excelWorksheet = new VstoWorksheetWrapper(worksheet);
                var reportResults = new ReportResults(reportModel.Report, results);
                // WriteToWorksheet returns the area it filled, which is saved as Extent so that a
                // later ClearPreviousResults can tell whether anything was drawn.
                reportModel.ReportLocation.Extent = ExcelInterop.WriteToWorksheet(reportResults, excelWorksheet, reportLocation.TopLeftCell);

                // Set only after the write completes, because a COMException above skips this line
                // and reruns the action.
                reportModel.LastQueryResult = results;

                logger.LogDebug("Finished Rendering report results:  " + reportModel.Report.Name + ".");

            });
        }

        /// <summary>
        /// Clears the full rectangle between the location's two corner cells, without the Extent
        /// check that ClearPreviousResults makes.
        /// </summary>
        public void RemoveReport(ExcelReportLocation location, Worksheet worksheet)
        {
            this.ExecuteSafelyWithRetries(() =>
            {
                ILogger logger = IocContainer.Instance.Get<ILogger<GridDisplayHelper>>();

                logger.LogDebug($"Removing Report.  Top Left: {location.TopLeftCell}, Bottom right: {location.BottomRightCell}");

                using (var range = Range(worksheet, location.TopLeftCell, location.BottomRightCell))
                {
                    this.ClearRange(range.Resource);
                }

                logger.LogDebug($"Finished removing Report.  Top Left: {location.TopLeftCell}, Bottom right: {location.BottomRightCell}");

            });
        }

        public void ClearPreviousResults(ExcelReportLocation location, Worksheet worksheet)
        {
            this.ExecuteSafelyWithRetries(() =>
            {
                // Nothing is cleared when the stored extent has zero height or zero width.
                // Otherwise the cleared area is the corner-to-corner rectangle, not the extent
                // itself.
                if (location.Extent.Height > 0 && location.Extent.Width > 0)
                {
                    Point topLeft = new Point(location.TopLeftCell.X, location.TopLeftCell.Y);
                    Point bottomRight = new Point(location.BottomRightCell.X, location.BottomRightCell.Y);

                    ILogger logger = IocContainer.Instance.Get<ILogger<GridDisplayHelper>>();

                    logger.LogDebug($"Clearing report results.  Top Left: {topLeft}, Bottom right: {bottomRight}");

                    // Clear entire range from the first cell to the end of the merged cells
                    using (var range = Range(worksheet, topLeft, bottomRight))
                    {
                        this.ClearRange(range.Resource);
                    }

                    logger.LogDebug("Finished clearing report results.");
                }
            });
        }

        private void ClearRange(Range range)
        {
            // Cells are unmerged first, and each step goes to ExecuteSafelyForCOM separately with
            // its own message.
            WorkbookUtils.ExecuteSafelyForCOM(() => range.UnMerge(), "Could not unmerge cells in the range prior to clearing.");
            WorkbookUtils.ExecuteSafelyForCOM(() => range.Clear(), "Could not clear the cells in the range.");
            WorkbookUtils.ExecuteSafelyForCOM(() => range.RowHeight = DefaultExcelRowHeight, "Could not set the range's row height to default.");
            // Rows is wrapped so that its COM reference is released after ClearOutline.
            using (var rows = range.Rows.WithComCleanup())
            {
                WorkbookUtils.ExecuteSafelyForCOM(() => rows.Resource.ClearOutline(), "Could not clear outlining from the range's rows.");
            }
        }

        /// <summary>
        /// Has no cap on attempts: the loop ends only when the action completes. Any exception
        /// other than a COMException leaves the loop and propagates to the caller.
        /// </summary>
        private void ExecuteSafelyWithRetries(Action action)
        {
            COMException lastException = null;
            var tryAgain = true;
            while (tryAgain)
            {
                try
                {
                    action();
                    tryAgain = false;
                }
                catch (COMException ex)
                {
                    // suppress log spam by not logging the same type of exception with the same message over and over
                    if (ex.Message != lastException?.Message)
                    {
                        IocContainer.Instance.Get<ILogger<GridDisplayHelper>>().LogWarning(ex, ex.Message);
                    }
                    lastException = ex;
                    // Blocks the calling thread for one second before the next attempt.
                    Thread.Sleep(TimeSpan.FromSeconds(1));
                }
            }
        }

        /// <summary>
        /// Callers must dispose the returned wrapper. The Cells wrapper used to build it is
        /// released when this method returns.
        /// </summary>
        public static ComObjectWrapper<Range> Range(Worksheet worksheet, Point topLeft, Point bottomRight)
        {
            using (var cells = worksheet.Cells.WithComCleanup())
            {
                Range worksheetRange = cells.Resource;
                // Cells is indexed row first, so X is the row and Y the column. For example,
                // topLeft (2,3) and bottomRight (10,5) give C2:E10.
                return worksheet.get_Range(worksheetRange[topLeft.X, topLeft.Y], worksheetRange[bottomRight.X, bottomRight.Y])
                                .WithComCleanup();
            }
        }
    }
}
