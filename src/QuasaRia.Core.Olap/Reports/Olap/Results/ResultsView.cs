/*
 * Presents a ResultsGrid as a read-only list of row views that show only the column headers
 * passing IncludeColumnInResults. The constructor builds the visible header list first, because
 * that pass fills the tuple-to-visible-index and visible-to-source-index maps that each
 * ResultsRowView receives. Callers can then look up columns by tuple, find the expand/collapse
 * column, or export to a DataTable. Dispose disposes every row and empties both lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.Results.Grid;

namespace QuasaRia.Core.Reports.Olap.Results {
    public class ResultsView : IReadOnlyList<ResultsRowView>, IDisposable {

        /// <summary>
        /// Guards Dispose so rows are disposed only once, even on repeated calls.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// This dictionary helps know what the index of a tuple is in the header row.
        /// The tuple index in the header row is different from where the value is in ResultsRowView since
        /// some columns are hidden.
        /// </summary>
        private readonly Dictionary<OlapTuple, int> visibleColumnIndexes = new Dictionary<OlapTuple, int>();

        /// <summary>
        /// This dictionary maps the index of a visible column to its index in the source header row.
        /// E.g. if the third column was not visible, but the 4th is, the third visible column
        /// maps to the 4th source column.
        /// </summary>
        private readonly Dictionary<int, int> visibleToSourceColumnIndexes = new Dictionary<int, int>();

        private readonly List<ResultsRowView> rows;
        private readonly List<ColumnHeader> columnHeaders;

        public IList<ColumnHeader> ColumnHeaders => columnHeaders;
        public int Count => rows.Count;
        public int ColumnCount => columnHeaders.Count;

        public ResultsRowView this[int index] => rows[index];

        public ResultsView(ResultsGrid resultData, IEnumerable<ColumnHeader> queryResultHeaders, bool hideColumnsWithoutValues) {
            Contract.RequiresNotNull(resultData, nameof(resultData));
            Contract.RequiresNotNull(queryResultHeaders, nameof(queryResultHeaders));
            // Must run before building rows: it sets columnHeaders and fills
            // visibleToSourceColumnIndexes, both of which are passed to every ResultsRowView.
            columnHeaders = BuildListOfVisibleColumnHeaders(queryResultHeaders, hideColumnsWithoutValues);
            rows = BuildListOfResultsRowView(resultData, hideColumnsWithoutValues);
        }

        /// <summary>
        /// A header is kept only if Visible; when hiding is on, it must also have data. For
        /// example, Visible true, ColumnHasData false and hide true gives false.
        /// </summary>
        public static bool IncludeColumnInResults(ColumnHeader columnHeader, bool hideColumnsWithoutValues) {
            return columnHeader.Visible && (!hideColumnsWithoutValues || columnHeader.ColumnHasData);
        }

        /// <summary>
        /// Returns the position among visible columns, or -1 for a tuple whose header was filtered
        /// out or never supplied.
        /// </summary>
        public int ColumnIndex(OlapTuple headerTuple) {
            if (!visibleColumnIndexes.TryGetValue(headerTuple, out int headerColumnIndex)) {
                return -1;
            }
            return headerColumnIndex;
        }

        public IEnumerator<ResultsRowView> GetEnumerator() {
            return rows.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return rows.GetEnumerator();
        }

        public void Dispose() {
            if (!disposed) {
                disposed = true;
                rows?.ForEach(r => r.Dispose());
                rows?.Clear();
                columnHeaders?.Clear();
            }
        }

        /// <summary>
        /// Checks only the cells of the first row; if several cells are flagged, the last one wins.
        /// Returns -1 when there are no rows or no flagged cell.
        /// </summary>
        public int HierarchyColumnIndex() {
            int retVal = -1;

            ResultsRowView firstRow = rows.FirstOrDefault();
            if (firstRow != null) {
                int num = 0;
                foreach (DataCellView d in firstRow) {
                    if (d.IsExpandCollapseColumn) {
                        retVal = num;
                    }
                    num++;
                }
            }
            return retVal;
        }

        public DataTable ToDataTable() {
            var rv = new DataTable();

            for (int j = 0; j < columnHeaders.Count; j++) {
                // Prefixing the visible index keeps names unique when captions repeat, for example
                // "0 - Sales" and "1 - Sales".
                var getColumnName = $"{j} - {columnHeaders[j].Caption}";
                _ = rv.Columns.Add(getColumnName, typeof(string));
            }
            foreach (ResultsRowView row in rows) {
                DataRow r = rv.NewRow();
                for (int j = 0; j < row.Count; j++) {
                    // Writes by position, so cell j fills the column built from visible header j;
                    // cells without a value become DBNull rather than an empty string.
                    r[j] = (row[j].VariantValue.HasValue) ? (object)row[j].VariantValue.GetValueAsString() : DBNull.Value;
                }
                rv.Rows.Add(r);
            }
            return rv;

        }

        /// <summary>
        /// Enumerates the grid only to count rows. Each view receives the whole grid, its row index
        /// and the visible-to-source map rather than the ResultsRow itself.
        /// </summary>
        private List<ResultsRowView> BuildListOfResultsRowView(ResultsGrid resultsGrid, bool hideColumnsWithoutValues) {
            var retVal = new List<ResultsRowView>(resultsGrid.RowCount);
            int rowIndex = 0;
            foreach (ResultsRow row in resultsGrid) {
                var rrv = new ResultsRowView(resultsGrid, columnHeaders, rowIndex++, visibleToSourceColumnIndexes, hideColumnsWithoutValues);
                retVal.Add(rrv);
            }
            return retVal;
        }

        /// <summary>
        /// Trace: headers A (kept), B (dropped), C (kept) give visible indexes A=0 and C=1, and the
        /// map {0→0, 1→2}. A repeated tuple overwrites its earlier visible index.
        /// </summary>
        private List<ColumnHeader> BuildListOfVisibleColumnHeaders(IEnumerable<ColumnHeader> queryResultHeaders, bool hideColumnsWithoutValues) {
            var retVal = new List<ColumnHeader>();
            int visibleColIndex = 0;
            int sourceColIndex = 0;
            foreach (ColumnHeader headerTuple in queryResultHeaders) {
                if (ResultsView.IncludeColumnInResults(headerTuple, hideColumnsWithoutValues)) {
                    retVal.Add(headerTuple);
                    visibleColumnIndexes[headerTuple.Tuple] = visibleColIndex;
                    visibleToSourceColumnIndexes[visibleColIndex] = sourceColIndex;
                    visibleColIndex++;
                }
                // Advances for every header, kept or not, so source positions stay aligned with
                // the grid's columns.
                sourceColIndex++;
            }
            return retVal;
        }
    }
}
