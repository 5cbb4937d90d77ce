using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.Formatting;
using QuasaRia.Core.Olap.Reports.Formatting.Rows;
using QuasaRia.Core.Olap.Reports.Results;
using QuasaRia.Core.Olap.Reports.Results.Grid;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.Core.Reports.Olap.Results
{
    /// <summary>
    /// Row view holding only the cells of included columns, in header order, each mapped to its
    /// source column in the grid.
    /// </summary>
    public class ResultsRowView : IReadOnlyList<DataCellView>, IDisposable
    {
        #region Constants

        /// <summary>
        /// Prefix for generated column names.
        /// </summary>
        public const string FakeColumnNamePrefix = "Column";

        #endregion


        #region Fields

        private bool disposed;
        private ResultsGrid resultData;
        private readonly int rowIdx;
        private List<DataCellView> cells;
        private IList<ColumnHeader> columnHeaders;
        private Dictionary<int, int> visibleToSourceColumnIndexes;

        #endregion


        #region Properties - Public

        public double? RowHeight
        {
            get
            {
                return RowFormat?.RowHeight;
            }
        }

        public RowFormat RowFormat
        {
            get { return sourceRow.RowFormat; }
        }

        public FormatStyle RowFormatStyle
        {
            get { return sourceRow.AppliedFormatStyle; }
        }

        public bool RowVisible
        {
            get { return sourceRow.RowVisible; }
        }

        /// <summary>
        /// The index of this instance in the containing ResultsView.
        /// The index is zero-based.
        /// </summary>
        public int RowIdx
        {
            get { return rowIdx; }
        }

        /// <summary>
        /// Gets the number of <see cref="DataCellView"/>s in this instance.
        /// </summary>
        public int Count
        {
            get { return cells.Count; }
        }

        /// <summary>
        /// Gets by index, the indexed <see cref="DataCellView"/> in this instance.
        /// </summary>
        public DataCellView this[int index]
        {
            get { return cells[index]; }
        }

        private ResultsRow sourceRow
        {
            // Looked up on each access, so changes to the grid at this index show here; throws
            // after Dispose because resultData becomes null.
            get { return resultData[rowIdx]; }
        }

        #endregion


        #region Constructor

        /// <exception cref="Contract.ContractException">Thrown when any arguments are null</exception>
        /// <exception cref="ArgumentException">Thrown when rowIdx is out of range</exception>
        internal ResultsRowView(ResultsGrid resultData,
                                IList<ColumnHeader> columnHeaders,
                                int rowIdx,
                                Dictionary<int, int> visibleToSourceColumnIndexes,
                                bool hideColumnsWithoutValues)
        {
            Contract.RequiresNotNull(resultData, nameof(resultData));
            Contract.RequiresNotNull(columnHeaders, nameof(columnHeaders));
            Contract.RequiresNotNull(visibleToSourceColumnIndexes, nameof(visibleToSourceColumnIndexes));

            var rowCount = resultData.RowCount;
            // Valid range is 0 to rowCount - 1; for example, with 5 rows, index 5 is rejected.
            Contract.Requires<ArgumentException>(rowIdx >= 0 && rowIdx < rowCount,
                string.Format("rowIdx is not in the expected range (0 - {0}): {1}", rowCount, rowIdx));

            this.resultData = resultData;
            this.columnHeaders = columnHeaders;
            this.rowIdx = rowIdx;
            this.visibleToSourceColumnIndexes = visibleToSourceColumnIndexes;
            cells = BuildCells(hideColumnsWithoutValues);
        }

        #endregion


        #region Methods - Public

        /// <summary>
        /// Gets the select <see cref="DataCellView"/> in this instance by
        /// zero-based ordinal index.
        /// </summary>
        public DataCellView Cell(int ordinal)
        {
            // Returns null instead of throwing when the ordinal is out of range; the indexer
            // throws.
            DataCellView result = null;
            if (ordinal >= 0 && ordinal < cells.Count)
            {
                result = cells[ordinal];
            }
            return result;
        }

        /// <summary>
        /// Gets an enumerator of the <see cref="DataCellView"/>s in this instance.
        /// </summary>
        public IEnumerator<DataCellView> GetEnumerator()
        {
            return cells.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return cells.GetEnumerator();
        }

        public void Dispose()
        {
            if (disposed == false)
            {
                // Disposes the cell views first so their back references to this row are dropped.
                cells.ForEach(c => c.Dispose());
                cells.Clear();
                resultData = null;
                disposed = true;
            }
        }

        /// <summary>
        /// Gets the (first) tuple of the cell with CellType 'Value'.
        /// </summary>
        /// <returns>
        /// * the tuple of the first cell view with CellType 'Value' if such a cell exists,
        /// * or else the tuple of the first source cell with CellType 'Value'
        /// * or null if there is no such cell.
        /// </returns>
        public OlapTuple FirstValueColumnTuple()
        {
            var tuple = cells.FirstOrDefault(c => c.CellType == CellType.Value)?.Tuple;
            if (tuple == null)
            {
                // Falls back to the raw row, which also covers value columns left out of the view.
                tuple = resultData[rowIdx].FirstOrDefault(c => c.CellType == CellType.Value)?.Tuple;
            }
            return tuple;
        }

        #endregion


        #region Methods - Private

        private List<DataCellView> BuildCells(bool hideColumnsWithoutValues)
        {
            var cellViews = new List<DataCellView>(resultData.ColumnCount);

            for (var vcIdx = 0; vcIdx < columnHeaders.Count; vcIdx++)
            {
                var header = columnHeaders[vcIdx];
                // Uses the same inclusion rule as ResultsView, so vcIdx counts every header and
                // the map has to be keyed the same way.
                if (ResultsView.IncludeColumnInResults(header, hideColumnsWithoutValues))
                {
                    // The visible columns might be a strict subset of the columns of the row.
                    // Therefore we need the index of the visible column 'vcIdx' to get at
                    // the corresponding DataCell of the row in resultData.

                    if (visibleToSourceColumnIndexes.TryGetValue(vcIdx, out int scIdx))
                    {
                        var cellView = new DataCellView(header, sourceRow[scIdx], this);
                        cellViews.Add(cellView);
                    }
                    else
                    {
                        // A missing entry means the map and the headers no longer match, so it
                        // throws instead of skipping the column and shifting the cells.
                        throw new KeyNotFoundException(
                            string.Format("Visible column index {0} for tuple '{1}' not found in visibleToSourceColumnIndexes map.",
                                vcIdx, header.Tuple));
                    }
                }
            }
            return cellViews;
        }

        #endregion
    }
}
