using System;
using System.Drawing;
using System.Linq;
using ClosedXML.Excel;
using QuasaRia.Core.Contracts;
using Font = QuasaRia.Core.Olap.Reports.Formatting.Fonts.Font;

namespace QuasaRia.Core.Helpers.Excel.Wrappers.NonVsto
{
    /// <summary>
    /// One worksheet of a ClosedXML workbook. Points are (row, column), both starting at 1.
    /// </summary>
    public class NonVstoWorksheetWrapper : IExcelWorksheet
    {
        private readonly IXLWorksheet worksheet;

        public NonVstoWorksheetWrapper(IXLWorksheet worksheet)
        {
            Contract.RequiresNotNull(worksheet, nameof(worksheet));
            this.worksheet = worksheet;
        }

        public IExcelRange Cells => new NonVstoRangeWrapper(worksheet.AsRange());

        public string Name
        {
            get => worksheet.Name;
            set => worksheet.Name = value;
        }

        /// <summary>
        /// Fitted widths come from the measured text, so they are not scaled further.
        /// </summary>
        public double WidthAdjustmentFactor { get; } = 1d;

        /// <summary>
        /// Pixels per character width unit of the default font.
        /// </summary>
        public double ExcelUnitFactor { get; } = 7d;

        /// <summary>
        /// Fitting a row measures wrapped text as well.
        /// </summary>
        public bool CanGetRowHeightWithWrappedText => true;

        public IExcelRange Range(Point topLeftPoint, Point bottomRightPoint)
        {
            return new NonVstoRangeWrapper(worksheet.Range(topLeftPoint.X, topLeftPoint.Y, bottomRightPoint.X, bottomRightPoint.Y));
        }

        public void SetRowHeight(int rowIndex, double rowHeight)
        {
            worksheet.Row(rowIndex).Height = rowHeight;
        }

        public void SetColumnWidth(int columnIndex, double columnWidth)
        {
            worksheet.Column(columnIndex).Width = columnWidth;
        }

        public double GetColumnWidth(int columnIndex)
        {
            return worksheet.Column(columnIndex).Width;
        }

        public double GetRowHeight(int rowIndex)
        {
            return worksheet.Row(rowIndex).Height;
        }

        /// <summary>
        /// Estimates the height in points: each line wraps at the width (in characters) and takes
        /// 1.3 times the font size (11 when unset).
        /// </summary>
        public double MeasureTextHeight(string text, Font font, double width)
        {
            var lineCount = text.Split('\n').Sum(line => Math.Max(1, (int)Math.Ceiling(line.TrimEnd('\r').Length / width)));
            return lineCount * (font?.FontSize ?? 11) * 1.3;
        }

        public void AutoFitColumns()
        {
            worksheet.Columns().AdjustToContents();
        }

        public void AutoFitColumn(int columnIndex)
        {
            worksheet.Column(columnIndex).AdjustToContents();
        }

        public void AutoFitRow(int rowIndex)
        {
            worksheet.Row(rowIndex).AdjustToContents();
        }

        /// <summary>
        /// Rows 1 to rowIndex stay visible while scrolling.
        /// </summary>
        public void FreezeRows(int rowIndex)
        {
            worksheet.SheetView.FreezeRows(rowIndex);
        }

        /// <summary>
        /// Writes the values from the top-left cell on; values past the bottom-right corner are
        /// left out.
        /// </summary>
        public void WriteReportData(object[,] displayResults, Point topLeftPoint, Point bottomRightPoint)
        {
            int rowCount = Math.Min(displayResults.GetLength(0), bottomRightPoint.X - topLeftPoint.X + 1);
            int columnCount = Math.Min(displayResults.GetLength(1), bottomRightPoint.Y - topLeftPoint.Y + 1);
            for (int row = 0; row < rowCount; row++)
            {
                for (int column = 0; column < columnCount; column++)
                {
                    worksheet.Cell(topLeftPoint.X + row, topLeftPoint.Y + column).Value = XLCellValue.FromObject(displayResults[row, column]);
                }
            }
        }

        /// <summary>
        /// Controls whether the summary row of a group sits above or below its detail rows.
        /// </summary>
        public void SetParentFirst(bool parentFirst)
        {
            worksheet.Outline.SummaryVLocation = parentFirst ? XLOutlineSummaryVLocation.Top : XLOutlineSummaryVLocation.Bottom;
        }

        public void GroupRows(int startIndex, int endIndex, int outlineLevel)
        {
            foreach (var row in worksheet.Rows(startIndex, endIndex))
            {
                row.OutlineLevel = outlineLevel;
            }
        }

        /// <summary>
        /// Hides the detail rows next to the summary row at parentIndex: those after it when
        /// summaries are on top, else those before it, up to the first row of the same or a lower
        /// outline level.
        /// </summary>
        public void CollapseGroup(int parentIndex)
        {
            int parentLevel = worksheet.Row(parentIndex).OutlineLevel;
            int step = worksheet.Outline.SummaryVLocation == XLOutlineSummaryVLocation.Top ? 1 : -1;
            for (int rowIndex = parentIndex + step; rowIndex >= 1 && worksheet.Row(rowIndex).OutlineLevel > parentLevel; rowIndex += step)
            {
                worksheet.Row(rowIndex).Hide();
            }
        }

        public void Dispose()
        {
        }
    }
}
