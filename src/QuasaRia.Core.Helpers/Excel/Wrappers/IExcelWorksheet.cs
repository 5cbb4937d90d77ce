/*
 * Disposable worksheet wrapper covering ranges addressed by corner Points, row heights and column
 * widths, text measurement, auto-fit, frozen rows, writing a two-dimensional object array, and row
 * grouping with outline levels and collapse.
 */
using System;
using System.Drawing;

using QuasaRia.Core.Olap.Reports.Formatting.Fonts;
using Font = QuasaRia.Core.Olap.Reports.Formatting.Fonts.Font;

namespace QuasaRia.Core.Helpers.Excel.Wrappers
{
    public interface IExcelWorksheet : IDisposable
    {
        IExcelRange Cells { get; }
        string Name { get; set; }

        double WidthAdjustmentFactor { get; }

        double ExcelUnitFactor { get; }

        bool CanGetRowHeightWithWrappedText { get; }

        IExcelRange Range(Point topLeftPoint, Point bottomRightPoint);
        void SetRowHeight(int rowIndex, double rowHeight);
        void SetColumnWidth(int columnIndex, double columnWidth);

        double GetColumnWidth(int columnIndex);

        double GetRowHeight(int rowIndex);

        double MeasureTextHeight(string text, Font font, double width);

        void AutoFitColumns();
        void AutoFitColumn(int columnIndex);

        void AutoFitRow(int rowIndex);

        void FreezeRows(int rowIndex);

        /// <summary>
        /// Takes the value grid together with the top-left and bottom-right corner Points it
        /// targets.
        /// </summary>
        void WriteReportData(
            object[,] displayResults,
            Point topLeftPoint,
            Point bottomRightPoint);

        void SetParentFirst(bool parentFirst);

        void GroupRows(int startIndex, int endIndex, int outlineLevel);

        void CollapseGroup(int parentIndex);
    }
}
