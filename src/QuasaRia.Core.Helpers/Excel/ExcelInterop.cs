/*
 * Exports OLAP report results to Excel workbooks through the IExcelApplication and IExcelWorksheet
 * wrappers, one worksheet per report. WriteResults names all sheets first, then calls
 * WriteToWorksheet for each. WriteToWorksheet builds a value grid with ToTwoDimensionArray and
 * writes an optional merged title row. It then layers formatting in a fixed order (defaults, then
 * column styles with Excel conditional formats, then row and cell styles), adds hyperlinks, writes
 * the data, sizes columns, freezes the header row and builds outline groups for expandable
 * hierarchies. Positions are Point values whose X is the sheet row and Y the sheet column;
 * WriteResults starts every sheet at (1, 1).
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Microsoft.Extensions.Logging;
using QuasaRia.Core.Data;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Helpers.Excel.Wrappers;
using QuasaRia.Core.Helpers.Formatting;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.Formatting;
using QuasaRia.Core.Olap.Reports.Formatting.Columns;
using QuasaRia.Core.Olap.Reports.Formatting.Conditionals;
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats;
using QuasaRia.Core.Olap.Reports.Formatting.Defaults;
using QuasaRia.Core.Olap.Reports.Plugins;
using QuasaRia.Core.Olap.Reports.Results.Grid;
using QuasaRia.Core.Olap.Reports.Results.Grouping;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Columns;
using QuasaRia.Core.Reports.Olap.Captions;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.Core.Reports.Plugins.Settings;
using QuasaRia.Core.Reports.Settings;

namespace QuasaRia.Core.Helpers.Excel
{
    /// <summary>
    /// Stateless static helpers: each call works only on the worksheet and results passed to it,
    /// plus the logger and Excel application it resolves from IocContainer.
    /// </summary>
    public class ExcelInterop
    {
        /// <summary>
        /// Largest column width Excel accepts; it caps explicit widths and is set temporarily while
        /// measuring the title and multi-member headers.
        /// </summary>
        public const int MaxExcelColumnWidth = 255;
        /// <summary>
        /// Width given to a column that has a format but no explicit ColumnWidth and is not
        /// auto-fitted, such as a whitespace column.
        /// </summary>
        public const int DefaultExcelColumnWidth = 8;
        /// <summary>
        /// Excel's limit on worksheet name length; names are truncated to it and auto-numbered
        /// within it.
        /// </summary>
        public const int MaxSheetNameLength = 31;
        /// <summary>
        /// Excel supports at most this many outline levels; a hierarchy deeper than this is written
        /// with no row grouping at all.
        /// </summary>
        public const int MaxExcelOutlineDepth = 8;

        /// <summary>
        /// Written as the cell text in place of date values earlier than minValidDateTime.
        /// </summary>
        private const string CellErrorValue = "#VALUE!";

        /// <summary>
        /// Lower bound checked by CellContainsOutOfRangeDate; earlier dates are not written as
        /// dates.
        /// </summary>
        private static readonly DateTime minValidDateTime = new DateTime(1900, 1, 1);

        /// <summary>
        /// Pairs one report's results with the unique sheet name generated for it before any sheet
        /// is created.
        /// </summary>
        private class WorksheetData
        {
            public ReportResults ReportResults { get; set; }
            public String WorksheetName { get; set; }
        }

        /// <summary>
        /// Write report results to the Excel workbook within a memory stream then write an array of bytes
        /// </summary>
        public static byte[] WriteToByteArray(IEnumerable<ReportResults> results, Action<int, string> progressCallBack)
        {
            byte[] fileByteArray = new byte[0];
            // The application is resolved from the IoC container and disposed at the end of this
            // block, so the workbook has to be serialized inside it.
            using (IExcelApplication excelApplication = IocContainer.Instance.Get<IExcelApplication>())
            {
                WriteResults(results, progressCallBack, excelApplication);

                // Runs only after every sheet is written; an exception while writing propagates
                // and no array is returned.
                fileByteArray = excelApplication.ToByteArray();
            }

            return fileByteArray;
        }

        /// <summary>
        /// Write report results to a worksheet on the specified Excel application
        /// </summary>
        /// <param name="results">The results to write out</param>
        /// <param name="topLeft">The top left corner of where to start writing results on the worksheet</param>
        /// <returns>The page row and column count (including title)</returns>
        public static Size WriteToWorksheet(
            ReportResults results,
            IExcelWorksheet worksheetWrapper,
            Point topLeft)
        {
            double titleHeight = 0;
            // Row 0 of the array holds captions and rows 1 onward the data, so GetLength(0) counts
            // sheet rows including the header and GetLength(1) counts columns; the two locals
            // below are used that way throughout, e.g. 10 data rows and 4 columns give columnCount
            // 11 and rowCount 4.
            var data = ToTwoDimensionArray(results);
            var columnCount = data.GetLength(0);
            var rowCount = data.GetLength(1);
            // Copied so the title can push the data down while topLeft keeps pointing at the title
            // cell.
            Point actualTopLeft = new Point(topLeft.X, topLeft.Y);

            var titlePlugin = results.Report.PluginManager.GetIfExists<ReportTitlePlugin>();
            // A report without the title plugin counts as having no title.
            bool hasTitle = titlePlugin?.HasTitle ?? false;
            if (hasTitle)
            {
                // The title cell is merged from topLeft's column to the last data column on the
                // same row.
                titleHeight = ApplyTitleAndFormatting(
                                  titlePlugin,
                                  worksheetWrapper,
                                  actualTopLeft,
                                  new Point(actualTopLeft.X, actualTopLeft.Y + rowCount - 1));
                // The header row and data start one row below the title.
                actualTopLeft = new Point(topLeft.X + 1, topLeft.Y);
            }

            // When the result has no columns, formatting, data, sizing and grouping are all
            // skipped, leaving only the title if there is one.
            if (rowCount > 0)
            {
                // Last written cell: row topLeft.X plus header and data rows minus one, column
                // topLeft.Y plus columns minus one; e.g. at (2, 1) with 10 data rows and 4 columns
                // it is (12, 4).
                var bottomRightPoint = new Point(columnCount - 1 + actualTopLeft.X, actualTopLeft.Y + rowCount - 1);
                // Styles and hyperlinks are put on the ranges first; WriteReportData then fills
                // the values into the same block.
                ApplyFormatting(results, worksheetWrapper, actualTopLeft, bottomRightPoint);
                ApplyHyperlinks(results, worksheetWrapper, actualTopLeft);
                worksheetWrapper.WriteReportData(data, actualTopLeft, bottomRightPoint);

                // Sets the title row height to fit the report title
                if (hasTitle)
                {
                    // The title height measured earlier is applied only now, after the data is
                    // written, and the title style is applied again to the merged cell.
                    worksheetWrapper.SetRowHeight(topLeft.X, titleHeight);
                    var formatStyle = titlePlugin.Format.FormatStyle;
                    worksheetWrapper
                        .Range(topLeft, topLeft)
                        .ApplyFormat(formatStyle, true);
                    // Counts the title row in the returned height.
                    columnCount++;
                }

                // The header row is fitted here and again after SetColumnSizes, because column
                // widths change in between.
                worksheetWrapper.AutoFitRow(actualTopLeft.X);
                SetColumnSizes(results, worksheetWrapper, actualTopLeft);
                worksheetWrapper.AutoFitRow(actualTopLeft.X);

                // Rows are frozen only when output begins on the sheet's first row; the frozen row
                // is the header row, which sits below the title when there is one.
                if (topLeft.X == 1)
                {
                    // Allows row headers to remain visible when scrolling down and freezes the header row
                    worksheetWrapper.FreezeRows(actualTopLeft.X);
                }

                // Outline grouping needs data rows, so an empty result is left ungrouped.
                if (results.Result.HasResult)
                {
                    ApplyGroups(results.Report, worksheetWrapper, actualTopLeft);
                }
            }

            // Width is the column count and height the sheet rows used: header, data rows and the
            // title row if present.
            return new Size(rowCount, columnCount);
        }

        /// <summary>
        /// Convert a proposed worksheet name to a worksheet name that can be added to the workbook
        /// </summary>
        /// <param name="proposedName">Proposed file name</param>
        /// <returns>Worksheet name</returns>
        public static String ToWorksheetName(String proposedName)
        {
            // Each character Excel forbids in sheet names is removed, not replaced, so "Sales/Q1:
            // [Draft]" becomes "SalesQ1 Draft".
            string[] illegalCharacters = new[] { "\\", "/", "*", "[", "]", ":", "?" };
            var newName = proposedName;

            foreach (var character in illegalCharacters)
            {
                newName = newName.Replace(character, String.Empty);
            }

            // Truncation happens after removal, so removed characters do not count toward the
            // limit; a name made only of forbidden characters ends up empty, and a null name
            // throws on Replace.
            newName = newName.Substring(0, Math.Min(MaxSheetNameLength, newName.Length));

            return newName;
        }

        public static void WriteResults(IEnumerable<ReportResults> results, Action<int, String> progressCallBack, IExcelApplication application)
        {
            // The logger is resolved on each call and only records progress per sheet.
            var logger = IocContainer.Instance.Get<ILogger<ExcelInterop>>();

            // Sheets are not guaranteed in the proper order so we will just generate the sheets in
            // reverse order so we can get the correct order during creation
            var worksheetData = GenerateWorksheetData(results);

            // When the wrapper inserts each new sheet ahead of the previous ones, adding them in
            // reverse leaves the workbook in input order.
            if (application.AddWorksheetIsReversed)
            {
                worksheetData.Reverse();
            }

            var worksheetCount = worksheetData.Count();
            for (var worksheetIndex = 0; worksheetIndex < worksheetCount; ++worksheetIndex)
            {
                var data = worksheetData[worksheetIndex];
                // Each worksheet wrapper is disposed as soon as its report has been written.
                using (var worksheet = application.Workbook.AddWorksheet(data.WorksheetName))
                {
                    logger.LogDebug($"Writing worksheet '{data.WorksheetName}' ({worksheetIndex + 1} of {worksheetCount})");
                    // The callback gets a 1-based position in creation order and the sheet name;
                    // when the list was reversed, position 1 is the last result.
                    progressCallBack(worksheetIndex + 1, data.WorksheetName);
                    // Every report starts at the sheet's first row and column, so WriteToWorksheet
                    // also freezes its header row.
                    WriteToWorksheet(
                        data.ReportResults,
                        worksheet,
                        new Point(1, 1));
                }
            }
        }

        /// <summary>
        /// Applies one style cell by cell, one single-cell range per coordinate: the coordinate's Y
        /// plus topLeftPoint.Y gives the range row, and its X plus topLeftPoint.X gives the range
        /// column.
        /// </summary>
        public static void FormatCells(IExcelWorksheet worksheetWrapper,
                                       Point topLeftPoint,
                                       FormatStyle formatStyle,
                                       IEnumerable<Point> cellCoordinates)
        {
            foreach (var cell in cellCoordinates)
            {
                Point topLeft = new Point(cell.Y + topLeftPoint.Y, cell.X + topLeftPoint.X);
                worksheetWrapper.Range(topLeft, topLeft).ApplyFormat(formatStyle);
            }
        }

        /// <summary>
        /// Returns the largest Depth among the active hierarchy's runtime entries, or 0 when there
        /// is no hierarchies plugin, no active hierarchy, expand/collapse is off or there are no
        /// entries; ApplyGroups computes the same maximum to decide whether outlines fit.
        /// </summary>
        public static int HierarchyDepth(OlapReport report)
        {
            int hierarchyDepth = 0;
            var hierarchiesPlugin = report.PluginManager.GetIfExists<HierarchiesPlugin>();
            var hierarchy = hierarchiesPlugin?.ActiveHierarchy();
            if (hierarchy?.ExpandCollapseEnabled == true)
            {
                var allRuntimeData = hierarchiesPlugin.HierarchyRuntimeData(hierarchy)?.All;
                if (allRuntimeData != null && allRuntimeData.Any())
                {
                    hierarchyDepth = allRuntimeData.Max(d => d.Depth);
                }
            }

            return hierarchyDepth;
        }

        #region Private methods

        /// <summary>
        /// Writes the title into one cell, measures the row height it needs and merges it across
        /// the report width, returning that height for WriteToWorksheet to set once the data is in
        /// place.
        /// </summary>
        private static double ApplyTitleAndFormatting(ReportTitlePlugin titlePlugin,
                                                      IExcelWorksheet worksheetWrapper,
                                                      Point topLeftPoint,
                                                      Point bottomRightPoint)
        {
            double height;
            // WriteReportData takes a two-dimensional block even for a single cell.
            object[,] titleData = new object[1, 1];
            string title = titlePlugin.CurrentReportTitle;
            titleData[0, 0] = title;
            worksheetWrapper.WriteReportData(titleData, topLeftPoint, topLeftPoint);

            var formatStyle = titlePlugin.Format.FormatStyle;
            var range = worksheetWrapper.Range(topLeftPoint, topLeftPoint);

            // Need to make the initial width to max column width in order for the calculation of the height to be correct
            // Otherwise the width might have been to short for the title
            worksheetWrapper.SetColumnWidth(topLeftPoint.Y, MaxExcelColumnWidth);

            // Text wrap the title if it contains any new lines
            range.WrapText = title.Contains(Environment.NewLine);

            range.ApplyFormat(formatStyle, true);

            worksheetWrapper.AutoFitRow(topLeftPoint.X);
            // Some wrappers cannot read back the height of wrapped text, so the height is computed
            // from the title, its font and the maximum column width instead.
            if (worksheetWrapper.CanGetRowHeightWithWrappedText)
            {
                height = worksheetWrapper.GetRowHeight(topLeftPoint.X);
            }
            else
            {
                height = worksheetWrapper.MeasureTextHeight(title, formatStyle.Font, MaxExcelColumnWidth);
            }

            // Restore row and column sizes to auto-fit
            worksheetWrapper.AutoFitColumn(topLeftPoint.Y);

            // Merge cells across the width of the report
            worksheetWrapper.Range(topLeftPoint, bottomRightPoint).MergeCells = true;

            return height;
        }

        /// <summary>
        /// Makes each non-blank cell in every hyperlink-flagged column a link whose target is the
        /// cell's own text.
        /// </summary>
        private static void ApplyHyperlinks(ReportResults results,
                                            IExcelWorksheet worksheetWrapper,
                                            Point topLeftPoint)
        {
            var result = results.Result;
            var formattedColumns = result.RawDataGrid.ColumnFormats
                .Where(cf => cf.HyperlinkColumn)
                .ToUniqueDictionary(c => c.PlacementTuple);

            if (formattedColumns.Any())
            {
                foreach (var colFormat in formattedColumns)
                {
                    // A column format with no matching column in the results view gives a negative
                    // index and is skipped.
                    var tuples = result.ResultsView.ColumnIndex(colFormat.Key);
                    if (tuples < 0)
                    {
                        continue;
                    }

                    var rowCount = result.ResultsView.Count;
                    // Sheet column is the report's first column plus the view index, e.g. index 2
                    // with topLeft.Y 1 is column 3.
                    var columnNumber = topLeftPoint.Y + tuples;
                    for (int row = 0; row < rowCount; row++)
                    {
                        var cell = result.ResultsView[row].Cell(tuples);
                        // Adding 1 skips the header row, so view row 0 lands on sheet row
                        // topLeft.X + 1.
                        var resultsRowColumn = new Point(topLeftPoint.X + row + 1, columnNumber);
                        using (var range = worksheetWrapper.Range(resultsRowColumn, resultsRowColumn))
                        {
                            var linkValue = cell.Value.ToString();
                            // Empty or whitespace values get no link.
                            if (!String.IsNullOrWhiteSpace(linkValue))
                            {
                                range.SetHyperlink(linkValue);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Styles the header row with the DefaultColumnHeader format, filling in bold italic, size
        /// 12 and a light blue fill where that format leaves them unset; nothing is done when no
        /// column is visible.
        /// </summary>
        private static void ApplyDefaultColumnHeaderFormatting(
            OlapReport report,
            IExcelWorksheet worksheetWrapper,
            Point topLeftPoint,
            int visibleColumnCount)
        {
            if (visibleColumnCount > 0)
            {
                var colHeaderFormat = report.Formatting.DefaultFormats
                    .First(df => df.FormatType == DefaultFormatType.DefaultColumnHeader)
                    ?.FormatStyle;
                if (colHeaderFormat == null)
                {
                    colHeaderFormat = new FormatStyle();
                }

                // Only an explicit Regular style is replaced; any other style, such as Bold alone,
                // is kept as it is.
                if (colHeaderFormat.Font.FontStyle == Olap.Reports.Formatting.Fonts.FontStyle.Regular)
                {
                    colHeaderFormat.Font.FontStyle = Olap.Reports.Formatting.Fonts.FontStyle.Bold | Olap.Reports.Formatting.Fonts.FontStyle.Italic;
                }

                if (colHeaderFormat.Font.FontSize == null)
                {
                    colHeaderFormat.Font.FontSize = 12;
                }

                if (colHeaderFormat.FillColorArgb == null)
                {
                    // The fill is an ARGB string: alpha FF followed by the six-digit RGB value.
                    colHeaderFormat.FillColorArgb = "#FF" + "ADD8E6"; // "ADD8E6" Excel "Light Blue"
                }

                // With both side borders inherited, or a single header, one style covers the whole
                // header row; otherwise the row is split so inner vertical borders are dropped and
                // the border outlines the block. E.g. four headers from column 1: column 1 loses
                // its right border, columns 2 to 3 lose both sides, column 4 loses its left.
                if ((colHeaderFormat.Border.LeftBorder.IsInherited
                     && colHeaderFormat.Border.RightBorder.IsInherited)
                    || visibleColumnCount == 1)
                {
                    var colHeadersRange = new Point(
                        topLeftPoint.X,
                        topLeftPoint.Y + visibleColumnCount - 1);
                    using (var range = worksheetWrapper.Range(topLeftPoint, colHeadersRange))
                    {
                        range.ApplyFormat(colHeaderFormat);
                    }
                }
                else
                {
                    var leftCol = new Point(topLeftPoint.X, topLeftPoint.Y);
                    using (var range = worksheetWrapper.Range(leftCol, leftCol))
                    {
                        // Each part works on its own clone, so the shared header style keeps both
                        // side borders for the next part.
                        var leftHeaderFormat = (FormatStyle)colHeaderFormat.Clone();
                        leftHeaderFormat.Border.RightBorder.LineStyle = Olap.Reports.Formatting.Borders.BorderLineStyle.None;
                        range.ApplyFormat(leftHeaderFormat);
                    }

                    // More than two headers - need extra set of header formatting
                    if (visibleColumnCount > 2)
                    {
                        var middleColsStart = new Point(topLeftPoint.X, topLeftPoint.Y + 1);
                        var middleColsRange = new Point(topLeftPoint.X, topLeftPoint.Y + visibleColumnCount - 2);
                        using (var range = worksheetWrapper.Range(middleColsStart, middleColsRange))
                        {
                            var middleHeaderFormat = (FormatStyle)colHeaderFormat.Clone();
                            middleHeaderFormat.Border.RightBorder.LineStyle = Olap.Reports.Formatting.Borders.BorderLineStyle.None;
                            middleHeaderFormat.Border.LeftBorder.LineStyle = Olap.Reports.Formatting.Borders.BorderLineStyle.None;
                            range.ApplyFormat(middleHeaderFormat);
                        }
                    }

                    // With exactly two headers only this right part and the left part are written.
                    var rightCol = new Point(topLeftPoint.X, topLeftPoint.Y + visibleColumnCount - 1);
                    using (var lastHeaderRange = worksheetWrapper.Range(rightCol, rightCol))
                    {
                        FormatStyle lastHeaderFormat = (FormatStyle)colHeaderFormat.Clone();
                        lastHeaderFormat.Border.LeftBorder.LineStyle = Olap.Reports.Formatting.Borders.BorderLineStyle.None;
                        lastHeaderRange.ApplyFormat(lastHeaderFormat);
                    }
                }
            }
        }

        /// <summary>
        /// Applies a column's default style to its data cells, splitting a bordered style into top,
        /// middle and bottom parts so horizontal borders frame the column as a whole, not each row.
        /// The range parameter is used only when there is no border; the bordered path builds its
        /// own ranges from the two corner cells.
        /// </summary>
        private static void ApplyColumnFormatting(
            IExcelRange range,
            IExcelWorksheet worksheetWrapper,
            Point topMostCell,
            Point bottomMostCell,
            FormatStyle formatStyle)
        {
            // If we don't have a border apply it and move on - there's nothing else to consider
            if (!formatStyle.Border.HasBorder)
            {
                range.ApplyFormat(formatStyle);
                return;
            }

            // Rows covered, inclusive: rows 3 to 7 give 5, so the top cell is row 3, the middle
            // rows 4 to 6 and the bottom cell row 7; with 2 rows there is no middle part, and with
            // 1 the top and bottom cell are the same cell, formatted twice.
            int rowSpan = bottomMostCell.X - topMostCell.X + 1;

            // clone the format - Top column always has no bottom borders
            using (var rangeTopCell = worksheetWrapper.Range(topMostCell, topMostCell))
            {
                var topColFormat = (FormatStyle)formatStyle.Clone();
                topColFormat.Border.BottomBorder.LineStyle = Olap.Reports.Formatting.Borders.BorderLineStyle.None;
                rangeTopCell.ApplyFormat(topColFormat);
            }

            if (rowSpan > 2)
            {
                // clone the format - Middle columns no top or bottom borders
                Point first = new Point(topMostCell.X + 1, topMostCell.Y);
                Point last = new Point(topMostCell.X + rowSpan - 2, topMostCell.Y);
                using (var rangeMiddles = worksheetWrapper.Range(first, last))
                {
                    var midColFormat = (FormatStyle)formatStyle.Clone();
                    midColFormat.Border.TopBorder.LineStyle = Olap.Reports.Formatting.Borders.BorderLineStyle.None;
                    midColFormat.Border.BottomBorder.LineStyle = Olap.Reports.Formatting.Borders.BorderLineStyle.None;
                    rangeMiddles.ApplyFormat(midColFormat);
                }
            }

            Point bottomCell = new Point(topMostCell.X + rowSpan - 1, topMostCell.Y);
            using (var rangeBottomCell = worksheetWrapper.Range(bottomCell, bottomCell))
            {
                // clone the format - Bottom column always has no top borders
                var botColFormat = (FormatStyle)formatStyle.Clone();
                botColFormat.Border.TopBorder.LineStyle = Olap.Reports.Formatting.Borders.BorderLineStyle.None;
                rangeBottomCell.ApplyFormat(botColFormat);
            }
        }

        /// <summary>
        /// Runs three passes over the same cells; each later pass writes over the earlier ones, so
        /// the order defaults, columns, rows and cells sets precedence.
        /// </summary>
        private static void ApplyFormatting(ReportResults results,
                                            IExcelWorksheet worksheetWrapper,
                                            Point topLeftPoint,
                                            Point bottomRightPoint)
        {
            // True when any row sets its own data format or a font that is not inherited.
            bool hasRowDataFormat = results.Result.RawDataGrid
                .Any(r => r.AppliedFormatStyle?.DataFormat != null || r.AppliedFormatStyle?.Font?.IsInherited() == false);
            // Columns in this set have their conditional formats evaluated per cell in
            // ApplyRowAndCellFormatting instead of as Excel conditional formats: every conditional
            // column once any row has its own data format or font, otherwise only columns whose
            // rules cannot use Excel conditional formatting.
            var colFormatsWithCellBasedConditionalFormatting = results.Result.RawDataGrid.ColumnFormats
                .Where(cf => cf.HasConditionalFormats && (hasRowDataFormat || !cf.CanUseExcelConditionalFormatting))
                .ToUniqueDictionary(c => c.PlacementTuple);

            ApplyDefaultFormats(
                results,
                worksheetWrapper,
                topLeftPoint);

            ApplyColumnFormatting(
                results,
                worksheetWrapper,
                topLeftPoint,
                bottomRightPoint,
                colFormatsWithCellBasedConditionalFormatting);

            ApplyRowAndCellFormatting(
                results,
                worksheetWrapper,
                topLeftPoint,
                colFormatsWithCellBasedConditionalFormatting);
        }

        /// <summary>
        /// Formats each column's header cell and, when there is a result, its data cells: a
        /// type-based number format, the column's default style and number format, and Excel
        /// conditional formats for columns not handled per cell. Columns are walked left to right
        /// from topLeftPoint.Y.
        /// </summary>
        private static void ApplyColumnFormatting(
            ReportResults results,
            IExcelWorksheet worksheetWrapper,
            Point topLeftPoint,
            Point bottomRightPoint,
            Dictionary<OlapTuple, ColumnFormat> colFormatsWithCellBasedConditionalFormatting)
        {
            var colHeaders = results.Result.ResultsView.ColumnHeaders;

            // Second try for column headers derived directly from report - if there was no result
            if (!colHeaders.Any())
            {
                var memberCaptions = CaptionsPlugin.GetMemberCaptionsFromPlugin(results.Report);
                // Built from the visible column definitions, so an empty result still gets styled
                // headers.
                colHeaders = results.Report.ColumnDefinitions
                    .Where(c => c.ColumnVisible)
                    .Select(c => c.ToColumnHeader(memberCaptions)).ToList();
            }

            if (colHeaders.Any())
            {
                var columnFormats = results.Result.RawDataGrid.ColumnFormats
                    .ToUniqueDictionary(c => c.PlacementTuple);

                // Sheet column of the current header, advanced once per header.
                int colHeaderIdx = topLeftPoint.Y;
                var visibleColumnCount = colHeaders.Count();
                ApplyDefaultColumnHeaderFormatting(results.Report, worksheetWrapper, topLeftPoint, visibleColumnCount);
                foreach (var header in colHeaders)
                {
                    Point resultsColumn = new Point(topLeftPoint.X, colHeaderIdx);
                    // Without a result only the header cells are formatted.
                    if (results.Result?.HasResult ?? false)
                    {
                        // Data cells run from the row below the header to the last row written for
                        // the report.
                        Point firstDataCell = new Point(resultsColumn.X + 1, colHeaderIdx);
                        Point lastDataCell = new Point(bottomRightPoint.X, colHeaderIdx);
                        using (var dataRange = worksheetWrapper.Range(firstDataCell, lastDataCell))
                        {
                            // default number format for column depends on data type
                            Type columnDataType = typeof(decimal);
                            // Label columns take their first dimension's source data type; value
                            // columns stay decimal and so get "#,##0.00".
                            if (header.CellType == CellType.Label)
                            {
                                var metaData = header.Tuple.OfType<Dimension>().First();
                                columnDataType = metaData.DataSourceDataType;
                            }

                            // Set in every case, so a type DefaultFormatString does not recognise
                            // sets an empty format string.
                            dataRange.NumberFormat = DefaultFormatString(columnDataType);
                            ColumnFormat colFormat;
                            // Columns without a ColumnFormat keep only the type-based number
                            // format.
                            if (columnFormats.TryGetValue(header.Tuple, out colFormat))
                            {
                                var colFormatStyle = colFormat.DefaultFormat.FormatStyle;
                                ApplyColumnFormatting(
                                    dataRange,
                                    worksheetWrapper,
                                    firstDataCell,
                                    lastDataCell,
                                    colFormatStyle);

                                var numberFormatString = colFormatStyle.DataFormat?.ExcelFormatString;
                                // The column's own Excel format string replaces the type-based
                                // one.
                                if (!String.IsNullOrWhiteSpace(numberFormatString))
                                {
                                    dataRange.NumberFormat = numberFormatString;
                                }

                                // Columns in the per-cell set are skipped here;
                                // ApplyRowAndCellFormatting handles their conditions.
                                if (!colFormatsWithCellBasedConditionalFormatting.ContainsKey(header.Tuple))
                                {
                                    foreach (var cf in colFormat.ConditionalFormats)
                                    {
                                        // The merged style, not the rule's own, supplies both the
                                        // conditional formatting and its number format.
                                        var conditionalFormatStyle = cf.FormatStyle.Merge(colFormat.DefaultFormat.FormatStyle);

                                        using (var conditional = dataRange.CreateConditionalFormat(cf))
                                        {
                                            conditional.ApplyFormat(conditionalFormatStyle);
                                            var condNumberFormatString = conditionalFormatStyle.DataFormat?.ExcelFormatString;
                                            if (!String.IsNullOrWhiteSpace(condNumberFormatString))
                                            {
                                                conditional.NumberFormat = condNumberFormatString;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    using (var headerRange = worksheetWrapper.Range(resultsColumn, resultsColumn))
                    {
                        // The report's header format for this column is applied over the default
                        // header styling already on the row.
                        var headerFormat = results.Report.Formatting.ColumnHeaderFormat(header.Tuple)?.FormatStyle;
                        if (headerFormat != null)
                        {
                            headerRange.ApplyFormat(headerFormat);
                        }

                        // Only captions with explicit line breaks wrap, the same rule used for the
                        // title.
                        headerRange.WrapText = header.Caption.Contains(Environment.NewLine);
                    }

                    colHeaderIdx++;
                }
            }
        }

        /// <summary>
        /// Applies row heights, row styles and cell-level styles to data rows, writing each row as
        /// runs of adjacent cells that share a style so each run takes one range. Rows with no row
        /// style, no conditional cell style and no per-cell conditional column keep the formatting
        /// already applied, apart from their height.
        /// </summary>
        private static void ApplyRowAndCellFormatting(
            ReportResults results,
            IExcelWorksheet worksheetWrapper,
            Point topLeftPoint,
            Dictionary<OlapTuple, ColumnFormat> colFormatsWithCellBasedConditionalFormatting)
        {
            if (results.Result?.HasResult ?? false)
            {
                // Starts one above topLeftPoint.X so that rowIdx + 2 is the current data row; with
                // topLeftPoint.X 1, view row 0 lands on sheet row 2.
                int rowIdx = topLeftPoint.X - 1;
                var view = results.Result.ResultsView;
                var defaultRowFormat = results.Report.Formatting.DefaultFormats
                   .FirstOrDefault(f => f.FormatType == DefaultFormatType.ValueColumn);

                for (var rowCounter = 0; rowCounter < view.Count(); rowCounter++)
                {
                    var row = view[rowCounter];
                    int displayRowIdx = rowIdx + 2;
                    if (row.RowFormat?.RowHeight != null)
                    {
                        // Rows whose format has no RowHeight keep the height already set.
                        worksheetWrapper.SetRowHeight(rowIdx + 2, row.RowFormat.RowHeight.Value / 1.3333);
                    }

                    var hasRowFormat = row.RowFormatStyle != null;
                    var hasCellLevelFormatting = row.Any(c => c.ConditionalCellFormatStyle != null);
                    // Cells are matched by header tuple, the same key as the PlacementTuple keys
                    // of the per-cell set.
                    var hasColumnFormatNeedingCellLevelFormatting = row.Any(c => colFormatsWithCellBasedConditionalFormatting.ContainsKey(c.HeaderTuple));

                    if (hasRowFormat || hasCellLevelFormatting || hasColumnFormatNeedingCellLevelFormatting)
                    {
                        // Combined style per cell, taken once per row and indexed by column
                        // position.
                        var formatting = row.Select(cell => cell.CellFormats.CombinedFormatStyle).ToArray();
                        // Merge any row level data format with the defaults
                        var rowDataFormat = row.RowFormatStyle?.DataFormat;
                        var rowNumberFormat = rowDataFormat?.ExcelFormatString;
                        // The row data format is merged with the ValueColumn default's data format
                        // in a clone, leaving the row's own instance as it is; without a default
                        // data format the row's format string is used unchanged.
                        if (rowDataFormat != null && defaultRowFormat.FormatStyle.DataFormat != null)
                        {
                            rowDataFormat = (DataFormat)rowDataFormat.Clone();
                            rowDataFormat.Merge(defaultRowFormat.FormatStyle.DataFormat);
                            rowNumberFormat = rowDataFormat.ExcelFormatString;
                        }
                        var hasRowNumberFormat = !String.IsNullOrEmpty(rowNumberFormat);

                        int blockColStart = 0;
                        for (var colIdx = 0; colIdx < row.Count; colIdx++)
                        {
                            var cell = row.Cell(colIdx);
                            var formattingStyle = formatting[colIdx];

                            // Number formats are cell specific - defaults take precedence
                            var colNumberFormat = formattingStyle.DataFormat?.ExcelFormatString;
                            // Value cells take the row's number format when there is one; label
                            // cells, and every cell in rows without one, use their own style's
                            // format.
                            var numberFormatString = hasRowNumberFormat && (cell.CellType == CellType.Value) ? rowNumberFormat : colNumberFormat;

                            // The last cell always closes the current run.
                            if (colIdx == row.Count - 1)
                            {
                                OutputCellBlock(
                                    displayRowIdx,
                                    topLeftPoint.Y + blockColStart,
                                    topLeftPoint.Y + colIdx,
                                    worksheetWrapper,
                                    numberFormatString,
                                    formattingStyle);
                            }
                            else
                            {
                                var nextCell = row.Cell(colIdx + 1);
                                var nextFormatting = formatting[colIdx + 1];
                                // A run ends when the next cell's style differs or, in rows with a
                                // number format, its cell type differs. E.g. styles A, A, B:
                                // column 0 continues, column 1 writes columns 0 to 1, and column 2
                                // writes column 2 alone.
                                var outputBecauseStyleChanged = !formattingStyle.Equals(nextFormatting);
                                var outputBecauseDataTypeChanged = hasRowNumberFormat && (nextCell.CellType != cell.CellType);
                                if (outputBecauseStyleChanged || outputBecauseDataTypeChanged)
                                {
                                    // A run is written with the number format computed for its
                                    // last cell.
                                    OutputCellBlock(
                                        displayRowIdx,
                                        topLeftPoint.Y + blockColStart,
                                        topLeftPoint.Y + colIdx,
                                        worksheetWrapper,
                                        numberFormatString,
                                        formattingStyle);
                                    blockColStart = colIdx + 1;
                                }
                            }
                        }
                    }

                    ++rowIdx;
                }
            }
        }

        /// <summary>
        /// Lays the report's default formats under everything else: first the Column default over
        /// the whole data area, then the LabelColumn or ValueColumn default over each run of
        /// adjacent columns of the same cell type, every run spanning all result rows.
        /// </summary>
        private static void ApplyDefaultFormats(ReportResults results,
                                                IExcelWorksheet worksheetWrapper,
                                                Point topLeftPoint)
        {
            // First data row, just below the header row.
            int rowIdx = topLeftPoint.X + 1;

            // Do column header formats (excel rows - but the columns in the report)
            var columnHeaders = results.Result.ColumnHeaders
                .Where(ch => ch.Visible)
                .ToList();

            var columnHeaderFormat = results.Report.Formatting.DefaultFormats
                .FirstOrDefault(f => f.FormatType == DefaultFormatType.Column);
            // Spans the visible column headers of the result and at least one row, so an empty
            // result still gets the Column default on the row below the header.
            OutputCellBlock(rowIdx, topLeftPoint.Y, topLeftPoint.Y + columnHeaders.Count - 1, worksheetWrapper, "", columnHeaderFormat.FormatStyle, Math.Max(results.Result.SizeOfResult, 1));

            // Do the rest of the rows
            if (results.Result.SizeOfResult > 0)
            {
                var dataFormat = results.Report.Formatting.DefaultFormats
                    .FirstOrDefault(f => f.FormatType == DefaultFormatType.ValueColumn);

                var rowValueFormat = results.Report.Formatting.DefaultFormats
                    .FirstOrDefault(f => f.FormatType == DefaultFormatType.LabelColumn);

                // Runs start with the first visible column's type, and each change of type closes
                // the run before it. E.g. Label, Label, Value, Value, Label gives columns 0 to 1
                // with LabelColumn, 2 to 3 with ValueColumn and 4 with LabelColumn.
                var rowType = columnHeaders.First().CellType;
                var blockColStart = 0;
                for (int colIdx = 0; colIdx < columnHeaders.Count; colIdx++)
                {
                    if (colIdx < columnHeaders.Count - 1)
                    {
                        var nextCellType = columnHeaders[colIdx + 1].CellType;
                        if (nextCellType != rowType)
                        {
                            // Any cell type other than Value takes the LabelColumn default.
                            var blockFormat = rowValueFormat.FormatStyle;
                            if (rowType == CellType.Value)
                            {
                                blockFormat = dataFormat.FormatStyle;
                            }

                            OutputCellBlock(
                                rowIdx,
                                topLeftPoint.Y + blockColStart,
                                topLeftPoint.Y + colIdx,
                                worksheetWrapper,
                                "",
                                blockFormat,
                                results.Result.SizeOfResult);

                            rowType = nextCellType;
                            blockColStart = colIdx + 1;
                        }
                    }
                    else
                    {
                        // The last column closes the final run.
                        var blockFormat = rowValueFormat.FormatStyle;
                        if (rowType == CellType.Value)
                        {
                            blockFormat = dataFormat.FormatStyle;
                        }

                        OutputCellBlock(
                            rowIdx,
                            topLeftPoint.Y + blockColStart,
                            topLeftPoint.Y + colIdx,
                            worksheetWrapper,
                            "",
                            blockFormat,
                            results.Result.SizeOfResult);
                    }
                }
            }
        }

        /// <summary>
        /// Formats the rectangle from (excelRowIdx, startCol) to (excelRowIdx + numRows - 1,
        /// endCol), one row by default. A null style or blank number format leaves that aspect
        /// untouched, so callers pass an empty string to apply a style alone.
        /// </summary>
        private static void OutputCellBlock(
            int excelRowIdx,
            int startCol,
            int endCol,
            IExcelWorksheet worksheetWrapper,
            string numberFormatString,
            FormatStyle formatStyle,
            int numRows = 1)
        {
            Point firstCell = new Point(excelRowIdx, startCol);
            Point lastCell = new Point(excelRowIdx + numRows - 1, endCol);
            using (var dataRange = worksheetWrapper.Range(firstCell, lastCell))
            {
                if (formatStyle != null)
                {
                    dataRange.ApplyFormat(formatStyle);
                }

                if (!String.IsNullOrWhiteSpace(numberFormatString))
                {
                    dataRange.NumberFormat = numberFormatString;
                }
            }
        }

        /// <summary>
        /// Maps a type to an Excel number format: text for string and char, thousands separators
        /// with two decimals for float, double and decimal, a whole-number pattern for short, int
        /// and long, and the culture's short date pattern for DateTime. Any other type, or null,
        /// gets an empty string.
        /// </summary>
        private static string DefaultFormatString(Type dataType)
        {
            var intTypes = new[] { typeof(short), typeof(int), typeof(long) };
            var decimalTypes = new[] { typeof(double), typeof(float), typeof(decimal) };

            string numberFormatString = "";

            if (dataType == typeof(string)
                || dataType == typeof(char))
            {
                numberFormatString = "@";
            }
            else if (decimalTypes.Contains(dataType))
            {
                numberFormatString = "#,##0.00";
            }
            else if (intTypes.Contains(dataType))
            {
                numberFormatString = "###0";
            }
            else if (dataType == typeof(DateTime))
            {
                // Taken from the exporting thread's culture, so the date format written varies
                // with that thread's settings.
                numberFormatString = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
            }

            return numberFormatString;
        }

        /// <summary>
        /// Wraps each result and names them all before returning, so every sheet name is known
        /// before the first sheet is added.
        /// </summary>
        private static List<WorksheetData> GenerateWorksheetData(IEnumerable<ReportResults> results)
        {
            var worksheetData = new List<WorksheetData>();
            foreach (var result in results)
            {
                worksheetData.Add(new WorksheetData
                {
                    ReportResults = result
                });
            }

            GenerateWorksheetNames(worksheetData);

            return worksheetData;
        }

        /// <summary>
        /// Names follow the input order: each sanitized report name goes to
        /// GenerateAutoNumberedName with the names taken so far and the 31-character limit, and its
        /// result joins the taken list before the next report is named.
        /// </summary>
        private static void GenerateWorksheetNames(IEnumerable<WorksheetData> worksheetData)
        {
            var worksheetNames = new List<string>();
            foreach (var data in worksheetData)
            {
                var properWorksheetName = ToWorksheetName(data.ReportResults.Report.Name);
                properWorksheetName = properWorksheetName.GenerateAutoNumberedName(worksheetNames, MaxSheetNameLength);
                worksheetNames.Add(properWorksheetName);
                data.WorksheetName = properWorksheetName;
            }
        }

        /// <summary>
        /// Builds the block for WriteReportData: row 0 holds column captions and row i + 1 the
        /// cells of view row i, converted for Excel.
        /// </summary>
        private static object[,] ToTwoDimensionArray(ReportResults results)
        {
            var report = results.Report;
            var view = results.Result.ResultsView;
            var colCount = view.ColumnCount;
            var formatting = report.Formatting;
            object[,] data = new object[view.Count() + 1, colCount];

            // Indexes of label columns whose dimension holds dates; their values are kept as text.
            var textFormatCols = new HashSet<int>();

            int columnIdx = 0;

            foreach (var columnHeader in view.ColumnHeaders)
            {
                data[0, columnIdx] = columnHeader.Caption;
                if (columnHeader.CellType == CellType.Label)
                {
                    var metaData = columnHeader.Tuple.OfType<Dimension>().First();
                    if (metaData.VariantType.HasDates())
                    {
                        textFormatCols.Add(columnIdx);
                    }
                }

                columnIdx++;
            }

            for (int i = 0; i < view.Count(); i++)
            {
                var resultsRow = view[i];
                for (int j = 0; j < resultsRow.Count; j++)
                {
                    var cell = resultsRow.Cell(j);

                    object value;
                    // Dates before minValidDateTime get the error text instead of a date value.
                    if (CellContainsOutOfRangeDate(cell))
                    {
                        value = CellErrorValue;
                    }
                    else
                    {
                        value = CellFormatter.FormatVariantValue(cell, formatting.ZeroHandling);
                        // Empty strings become null so the cell stays blank, except in text
                        // columns.
                        if (value is string stringValue && !textFormatCols.Contains(j) && String.IsNullOrEmpty(stringValue))
                        {
                            value = null;
                        }
                    }

                    if (cell.IsExpandCollapseColumn)
                    {
                        // Expand/collapse cells are indented six spaces per level, e.g.
                        // Indentation 2 adds 12 spaces; this makes the value a string, and a null
                        // value becomes just the spaces.
                        value = new String(' ', cell.Indentation * 6) + value;
                    }

                    // A leading apostrophe makes Excel keep the entry as text instead of
                    // converting it to a date; it goes in front of any indentation spaces.
                    if (textFormatCols.Contains(j) && value is string text && !String.IsNullOrEmpty(text))
                    {
                        value = "'" + text;
                    }

                    data[i + 1, j] = value;
                }
            }

            return data;
        }

        /// <summary>
        /// Reads the setting through the settings plugin; a missing plugin or setting counts as
        /// false.
        /// </summary>
        private static bool HideColumnsWithoutData(OlapReport report)
        {
            return report.PluginManager.GetIfExists<ReportSettingsPlugin>()
                       ?.Get<HideColumnsWithoutDataSetting>()
                       ?.HideColumnsWithoutData
                   ?? false;
        }

        /// <summary>
        /// Builds row outlines when the active hierarchy has expand/collapse on and its deepest
        /// level fits Excel's outline limit. All groups are created first, from the shallowest
        /// depth down, then entries that are not expanded are collapsed from the deepest depth up,
        /// each depth in Index order. Only entries with leaves take part.
        /// </summary>
        private static void ApplyGroups(OlapReport report, IExcelWorksheet worksheetWrapper, Point topLeftPoint)
        {
            var hierarchiesPlugin = report.PluginManager.GetIfExists<HierarchiesPlugin>();
            var hierarchy = hierarchiesPlugin?.ActiveHierarchy();
            if (hierarchy?.ExpandCollapseEnabled == true)
            {
                var allRuntimeData = hierarchiesPlugin.HierarchyRuntimeData(hierarchy)?.All;
                if (allRuntimeData != null && allRuntimeData.Any())
                {
                    var maxDepth = allRuntimeData.Max(d => d.Depth);
                    if (maxDepth <= MaxExcelOutlineDepth)
                    {
                        // The hierarchy's parent placement goes to the sheet before any group is
                        // created.
                        worksheetWrapper.SetParentFirst(hierarchy.ParentFirst);
                        foreach (var group in allRuntimeData.GroupBy(d => d.Depth).OrderBy(g => g.Key))
                        {
                            foreach (var entry in group.OrderBy(d => d.Index).Where(r => r.HasLeaves))
                            {
                                ApplyGroup(entry, worksheetWrapper, topLeftPoint, hierarchy.ParentFirst);
                            }
                        }

                        foreach (var group in allRuntimeData.GroupBy(d => d.Depth)
                            .OrderBy(g => g.Key).Reverse())
                        {
                            foreach (var entry in group.OrderBy(d => d.Index)
                                .Where(r => r.HasLeaves && !r.Expanded))
                            {
                                CollapseGroup(entry, worksheetWrapper, topLeftPoint, hierarchy.ParentFirst);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Groups one entry's rows at outline level Depth + 1. CalculateIndexes gives its span of
        /// view rows; for more than one row the first index is dropped when parentFirst is true and
        /// the last otherwise, then the span moves down by topLeftPoint.X plus the header row. E.g.
        /// span 4 to 9, parentFirst, topLeftPoint.X 2 give sheet rows 8 to 12.
        /// </summary>
        private static void ApplyGroup(HierarchyRuntimeData runtimeData,
                                       IExcelWorksheet worksheetWrapper,
                                       Point topLeftPoint,
                                       bool parentFirst)
        {
            int firstChildIndex, lastChildIndex;
            runtimeData.CalculateIndexes(out firstChildIndex, out lastChildIndex);

            int headerOffset = 1;
            // A one-row span is grouped as that single row, with nothing dropped.
            if (firstChildIndex == lastChildIndex)
            {
                firstChildIndex = firstChildIndex + topLeftPoint.X + headerOffset;
                lastChildIndex = firstChildIndex;
            }
            else
            {
                if (parentFirst)
                {
                    firstChildIndex++;
                }
                else
                {
                    lastChildIndex--;
                }

                firstChildIndex += topLeftPoint.X + headerOffset;
                lastChildIndex += topLeftPoint.X + headerOffset;
            }

            int depth = runtimeData.Depth + 1;
            worksheetWrapper.GroupRows(firstChildIndex, lastChildIndex, depth);
        }

        /// <summary>
        /// Collapses the outline at one sheet row: the entry's own Index, or with parentFirst the
        /// first index from CalculateIndexes, moved down by topLeftPoint.X plus the header row;
        /// e.g. Index 5 with topLeftPoint.X 1 collapses at row 7.
        /// </summary>
        private static void CollapseGroup(HierarchyRuntimeData runtimeData,
                                          IExcelWorksheet worksheetWrapper,
                                          Point topLeftPoint,
                                          bool parentFirst)
        {
            int firstChildIndex = runtimeData.Index;
            if (parentFirst)
            {
                int lastChildIndex;
                runtimeData.CalculateIndexes(out firstChildIndex, out lastChildIndex);
            }

            int headerOffset = 1;
            firstChildIndex += topLeftPoint.X + headerOffset;
            worksheetWrapper.CollapseGroup(firstChildIndex);
        }

        /// <summary>
        /// Auto-fits every column, then walks the report columns from topLeftPoint.Y. A column with
        /// no ColumnFormat, or with one that has no explicit width and no whitespace dimension,
        /// stays auto-fitted and is scaled by WidthAdjustmentFactor; every other column gets a
        /// fixed width.
        /// </summary>
        private static void SetColumnSizes(ReportResults results, IExcelWorksheet worksheetWrapper, Point topLeftPoint)
        {
            // Null when there is no result or grid, in which case every column stays auto-fitted.
            var colFormats = results.Result?.RawDataGrid?.ColumnFormats?.ToUniqueDictionary(c => c.PlacementTuple);

            int column = topLeftPoint.Y;

            double widthAdjustment = worksheetWrapper.WidthAdjustmentFactor;
            double excelFactor = worksheetWrapper.ExcelUnitFactor;

            worksheetWrapper.AutoFitColumns();

            foreach (var header in results.Result.ResultsView.ColumnHeaders)
            {
                var autofitColumn = true;
                ColumnFormat colFormat = null;
                if (colFormats?.TryGetValue(header.Tuple, out colFormat) == true)
                {
                    autofitColumn = !colFormat.ColumnWidth.HasValue
                                    && !colFormat.PlacementTuple.OfType<WhitespaceDimension>().Any();
                }

                if (autofitColumn)
                {
                    // Multi-member headers are widened to the maximum before a second fit.
                    if (header.Tuple.Count > 1)
                    {
                        worksheetWrapper.SetColumnWidth(column, MaxExcelColumnWidth);
                        worksheetWrapper.AutoFitColumn(column);
                    }

                    // A factor of zero or below skips scaling; e.g. a factor of 1.2 turns width 10
                    // into 12.
                    if (widthAdjustment >= double.Epsilon)
                    {
                        var currentColumnSize = worksheetWrapper.GetColumnWidth(column);
                        worksheetWrapper.SetColumnWidth(column, currentColumnSize * widthAdjustment);
                    }
                }
                else
                {
                    // An explicit width is divided by ExcelUnitFactor and capped at 255, e.g. 140
                    // with factor 7 gives 20, while 2100 gives 300 and is capped to 255; a
                    // whitespace column without a width gets 8.
                    var columnWidth = colFormat.ColumnWidth.HasValue
                                          ? colFormat.ColumnWidth.Value / excelFactor
                        : DefaultExcelColumnWidth;

                    var excelWidth = Math.Min(
                        MaxExcelColumnWidth,
                        columnWidth);
                    worksheetWrapper.SetColumnWidth(column, excelWidth);
                }

                column++;
            }
        }

        /// <summary>
        /// Checks for a value that is a valid DateTime value, but would be interpreted in Excel as 0 (blank) or a negative
        /// number.
        /// </summary>
        /// <param name="cell">Cell containing a DateTime value.</param>
        /// <returns>True if the DateTime value would not be compatible with Excel as is, but could be with proper formatting.</returns>
        private static bool CellContainsOutOfRangeDate(DataCellView cell)
        {
            var result = false;
            if (cell.VariantValue.HasValue)
            {
                // Only DateTime and Date variants are compared; a cell without a value is never
                // out of range.
                if (cell.VariantValue.DataType == VariantType.DateTime ||
                    cell.VariantValue.DataType == VariantType.Date)
                {
                    result = cell.VariantValue.GetValueAsDateTime() < minValidDateTime;
                }
            }

            return result;
        }

        #endregion
    }
}
