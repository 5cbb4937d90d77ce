/*
 * Implements IExcelWorksheet on top of an Excel interop Worksheet. Each intermediate COM object
 * (Cells, corner cells, EntireRow or EntireColumn, Rows, Outline, Application, ActiveWindow) is
 * wrapped with WithComCleanup inside a using, so it is released before the call returns. Cell
 * positions are Points whose X is the row and Y the column. ComRange builds a range from two
 * corner cells, and the row and column helpers widen a single anchor cell to the whole row or
 * column. Freezing panes and bulk writes go through the inherited TryExcelOperation, along with
 * the message for a failure.
 */
using Microsoft.Office.Interop.Excel;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Helpers.Excel.Wrappers;
using QuasaRia.Core.Olap.Reports.Formatting.Fonts;
using System;
using System.Drawing;
using VSTOContrib.Core.Extensions;
using Font = QuasaRia.Core.Olap.Reports.Formatting.Fonts.Font;
using Point = System.Drawing.Point;

namespace QuasaRia.UI.WPF.Helpers.Excel.Vsto
{
	public class VstoWorksheetWrapper : VstoComObjectWrapper, IExcelWorksheet
    {
        #region *** Fields       ***
        /// <summary>
        /// Only the internal constructor sets this. When it is present, Dispose releases it, so a
        /// worksheet passed in directly is never released by this class.
        /// </summary>
        private ComObjectWrapper<Microsoft.Office.Interop.Excel.Worksheet> worksheetWrapper;
        /// <summary>
        /// Every member acts on this object. Dispose never touches it directly; it is released only
        /// through worksheetWrapper.
        /// </summary>
        private Microsoft.Office.Interop.Excel.Worksheet worksheet;
        /// <summary>
        /// Keeps repeated Dispose calls from disposing worksheetWrapper more than once.
        /// </summary>
        private bool disposed = false;
        #endregion

        #region *** Properties   ***

        public IExcelRange Cells { get { throw new NotImplementedException(); } }

        public string Name
        {
            get { return worksheet.Name; }
            set { worksheet.Name = value; }
        }

        public bool CanGetRowHeightWithWrappedText { get { return true; } }

        public double WidthAdjustmentFactor { get; } = 1d;

        public double ExcelUnitFactor { get; } = 7d;
        #endregion

        #region *** Constructors ***

        /// <summary>
        /// Takes the worksheet from the wrapper's Resource, so the worksheet and the wrapper that
        /// owns its cleanup stay paired.
        /// </summary>
        internal VstoWorksheetWrapper(ComObjectWrapper<Microsoft.Office.Interop.Excel.Worksheet> worksheetWrapper)
        {
            Contract.RequiresNotNull(worksheetWrapper, "worksheetWrapper");
            this.worksheetWrapper = worksheetWrapper;
            this.worksheet = worksheetWrapper.Resource;
        }

        /// <summary>
        /// Leaves worksheetWrapper null, so Dispose has nothing to release for an instance built
        /// this way.
        /// </summary>
        public VstoWorksheetWrapper(Microsoft.Office.Interop.Excel.Worksheet worksheet)
        {
            this.worksheet = worksheet;
        }
        #endregion

        #region *** Public Methods ***

        public void Dispose()
        {
            if (!disposed)
            {
                // Null-conditional because the public constructor never sets a wrapper.
                worksheetWrapper?.Dispose();
                disposed = true;
            }
        }

        public IExcelRange Range(Point topLeftPoint, Point bottomRightPoint)
        {
            // The range wrapper from ComRange is not disposed here; the returned VstoRangeWrapper
            // holds it.
            return new VstoRangeWrapper(this.ComRange(topLeftPoint, bottomRightPoint));
        }

        public void SetRowHeight(int rowIndex, double rowHeight)
        {
            // Reaches the row through cell (rowIndex, 1) and its EntireRow, then writes RowHeight.
            // The three wrappers unwind in reverse order after the assignment. For example,
            // SetRowHeight(3, 20) sets row 3 to 20.
            using (var rangeWrapper = worksheet.Cells.WithComCleanup())
                using (var cellWrapper = ((Range)rangeWrapper.Resource.Cells[(object)rowIndex, (object)1]).WithComCleanup())
                    using (var entireRowWrapper = cellWrapper.Resource.EntireRow.WithComCleanup())
                        entireRowWrapper.Resource.RowHeight = (object)rowHeight;
        }

        public void SetColumnWidth(int columnIndex, double columnWidth)
        {
            // The lambda runs while the EntireColumn wrapper is still open, so the range is live
            // when the width is assigned.
            this.ActionOnEntireColumn(columnIndex, (r) => r.ColumnWidth = columnWidth);
        }

        /// <summary>
        /// Point X is the row and Y is the column here, matching the order of Cells[row, column] in
        /// ComRange. The value read back is ColumnWidth, in character units, as SetColumnWidth
        /// writes it.
        /// </summary>
        public double GetColumnWidth(int columnIndex)
        {
            // Row 1 only anchors one cell, and EntireColumn widens it to the whole column. The COM
            // property returns object, hence the cast to double.
            var point = new Point(1, columnIndex);
            using (var rangeWrapper = this.ComRange(point, point))
                using (var entireColumnWrapper = rangeWrapper.Resource.EntireColumn.WithComCleanup())
                    return (double)entireColumnWrapper.Resource.ColumnWidth;
        }

        public double GetRowHeight(int rowIndex)
        {
            // Column 1 only anchors one cell. The height is read from Height, whereas SetRowHeight
            // writes RowHeight.
            var point = new Point(rowIndex, 1);
            using (var rangeWrapper = this.ComRange(point, point))
                using (var entireRowWrapper = rangeWrapper.Resource.EntireRow.WithComCleanup())
                    return (double)entireRowWrapper.Resource.Height;
        }

        public double MeasureTextHeight(string text, Font font, double width)
        {
            throw new NotImplementedException();
        }

        public void AutoFitColumns()
        {
            // Fits every column of the sheet in a single AutoFit call through Cells.Columns
            // instead of looping column by column.
            using (var rangeWrapper = worksheet.Cells.WithComCleanup())
                using (var entireColWrapper = rangeWrapper.Resource.Columns.WithComCleanup())
                    entireColWrapper.Resource.AutoFit();
        }

        public void AutoFitColumn(int columnIndex)
        {
            this.ActionOnEntireColumn(columnIndex, (r) => r.AutoFit());
        }

        public void AutoFitRow(int rowIndex)
        {
            this.ActionOnEntireRow(rowIndex, (r) => r.AutoFit());
        }

        public void FreezeRows(int rowIndex)
        {
            TryExcelOperation<VstoWorksheetWrapper>(
                (Action)(() =>
                    {
                        // Acts on the application's active window rather than on this worksheet
                        // object, so the freeze applies to whatever sheet that window shows.
                        using (var wrapper = worksheet.Application.WithComCleanup())
                            using (var activeWindowWrapper = wrapper.Resource.ActiveWindow.WithComCleanup())
                            {
                                // Nothing is done while a chart is active. SplitRow is set before
                                // FreezePanes, so rowIndex 2 keeps rows 1 and 2 fixed above the
                                // split.
                                if (activeWindowWrapper.Resource.ActiveChart == null)
                                {
                                    activeWindowWrapper.Resource.SplitRow = rowIndex;
                                    activeWindowWrapper.Resource.FreezePanes = true;
                                }
                            }
                    }),
                "An unexpected error occurred while splitting and freezing panes in the active window of Excel.",
                25,
                true);
        }

        /// <summary>
        /// Resolves the two corner cells as ComRange does, then assigns the whole array in a single
        /// Value write. For example, corners (2,1) and (4,3) span rows 2 to 4 and columns 1 to 3, a
        /// 3 by 3 block for displayResults.
        /// </summary>
        public void WriteReportData(object[,] displayResults, Point topLeftPoint, Point bottomRightPoint)
        {
            TryExcelOperation<VstoWorksheetWrapper>(() =>
            {
                using (var rangeWrapper = worksheet.Cells.WithComCleanup())
                    using (var topLeftWrapper = ((Range)rangeWrapper.Resource[topLeftPoint.X, topLeftPoint.Y]).WithComCleanup())
                        using (var bottomRightWrapper = ((Range)rangeWrapper.Resource[bottomRightPoint.X, bottomRightPoint.Y]).WithComCleanup())
                            using (var rngWrapper = ((Microsoft.Office.Interop.Excel._Worksheet)worksheet)
                                                        .Range[topLeftWrapper.Resource, bottomRightWrapper.Resource]
                                                        .WithComCleanup())
                                rngWrapper.Resource.Value = displayResults;
            },
            "An unexpected error occurred while setting the report results into the Excel range.",
            25,
            false);
        }

        public void SetParentFirst(bool parentFirst)
        {
            // true places outline summary rows above their detail rows, and false places them
            // below.
            using (var outlineWrapper = worksheet.Outline.WithComCleanup())
                outlineWrapper.Resource.SummaryRow = parentFirst ? Microsoft.Office.Interop.Excel.XlSummaryRow.xlSummaryAbove : Microsoft.Office.Interop.Excel.XlSummaryRow.xlSummaryBelow;
        }

        public void GroupRows(int startIndex, int endIndex, int outlineLevel)
        {
            // Rows are addressed as a row-span string. For example, startIndex 5 and endIndex 9
            // give "5:9", which covers rows 5 through 9 inclusive.
            var range = $"{startIndex}:{endIndex}";

            using (var rowWrapper = ((Range)worksheet.Rows[range, Type.Missing]).WithComCleanup())
            {
                rowWrapper.Resource.OutlineLevel = outlineLevel;
                // Group is called with every optional argument omitted, after OutlineLevel has
                // been set on the same rows.
                rowWrapper.Resource.Group(Type.Missing,
                                          Type.Missing,
                                          Type.Missing,
                                          Type.Missing);
            }
        }

        public void CollapseGroup(int parentIndex)
        {
            // Targets the single parent row. ShowDetail is read first, so a group that is already
            // collapsed is left untouched.
            using (var rowWrapper = ((Range)worksheet.Rows[parentIndex, Type.Missing]).WithComCleanup())
            {
                if (rowWrapper.Resource.ShowDetail)
                    rowWrapper.Resource.ShowDetail = false;
            }
        }
        #endregion

        #region *** Implementation ***

        /// <summary>
        /// Shared by SetColumnWidth and AutoFitColumn. It anchors on row 1 of the column, widens to
        /// EntireColumn, and runs the action while both wrappers are open; they are released once
        /// the action returns.
        /// </summary>
        private void ActionOnEntireColumn(int columnIndex, Action<Range> action)
        {
            var point = new Point(1, columnIndex);
            using (var rangeWrapper = this.ComRange(point, point))
                using (var entireColumnWrapper = rangeWrapper.Resource.EntireColumn.WithComCleanup())
                    action(entireColumnWrapper.Resource);
        }

        /// <summary>
        /// Shared by AutoFitRow. It anchors on column 1 of the row and runs the action on EntireRow
        /// before both wrappers are released.
        /// </summary>
        private void ActionOnEntireRow(int rowIndex, Action<Range> action)
        {
            var point = new Point(rowIndex, 1);
            using (var rangeWrapper = this.ComRange(point, point))
                using (var entireRowWrapper = rangeWrapper.Resource.EntireRow.WithComCleanup())
                    action(entireRowWrapper.Resource);
        }

        /// <summary>
        /// Cells is indexed as [row, column] from each Point's X and Y. The Cells and corner-cell
        /// wrappers are released on return, but the returned range wrapper stays live. Every caller
        /// in this class either disposes it with using or hands it to VstoRangeWrapper.
        /// </summary>
        private ComObjectWrapper<Range> ComRange(Point topLeftPoint, Point bottomRightPoint)
        {
            using (var rangeWrapper = worksheet.Cells.WithComCleanup())
            {
                Range wksht = rangeWrapper.Resource;
                using (var topLeftWrapper = ((Range)wksht[topLeftPoint.X, topLeftPoint.Y]).WithComCleanup())
                    using (var bottomRightWrapper = ((Range)wksht[bottomRightPoint.X, bottomRightPoint.Y]).WithComCleanup())
                        return ((Microsoft.Office.Interop.Excel._Worksheet)worksheet)
                                    .Range[topLeftWrapper.Resource, bottomRightWrapper.Resource]
                                    .WithComCleanup();
            }
        }

        #endregion
    }
}
