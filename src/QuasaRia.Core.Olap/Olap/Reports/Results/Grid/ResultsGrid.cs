/*
 * Holds a report's result table as a list of ResultsRow objects, together with the grid's column
 * count and per-column formats. It is exposed as a read-only list with an index setter. Rows are
 * made with NewRow, which sizes them for ColumnCount, and are then attached with AddRow or
 * InsertRow. Only the rows, ColumnCount and ColumnFormats take part in JSON serialization.
 */
using System.Collections.Generic;
using System.Collections;
using QuasaRia.Core.Contracts;
using System.Linq;
using System;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Elements.Members;
using Newtonsoft.Json;
using QuasaRia.Core.Olap.Reports.Formatting.Columns;

namespace QuasaRia.Core.Olap.Reports.Results.Grid
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ResultsGrid : IReadOnlyList<ResultsRow>, ICloneable
    {
        [JsonProperty]
        private List<ResultsRow> rows;

        /// <summary>
        /// Used only as the initial list capacity in Clear; it does not limit how many rows can be
        /// added.
        /// </summary>
        private int expectedRowCount;

        public int RowCount { get { return rows.Count; } }

        [JsonProperty]
        public int ColumnCount { get; private set; }
        
        public ResultsRow this[int rowIndex]
        {
            get
            {
                if (rows != null) { return rows[rowIndex]; }
                else { return null; };
            }
            set 
            { 
                // Null rows are rejected. The getter returns null only when no row list exists.
                Contract.RequiresNotNull(value, "value");
                rows[rowIndex] = value;
            }
        }

        public ResultsGrid(int expectedRowCount, int columnCount)
        {
            Contract.Requires<ArgumentException>(expectedRowCount >= 0, "The number of expected rows must be greater than or equal to 0.");
            Contract.Requires<ArgumentException>(columnCount >= 0, "The number of columns must be greater than or equal to 0.");

            ColumnCount = columnCount;
            this.expectedRowCount = expectedRowCount;

            // Clear creates both the row list and ColumnFormats, so neither is null once
            // construction finishes.
            Clear();
        }

        [JsonProperty]
        public List<ColumnFormat> ColumnFormats { get; private set; }

        public ResultsRow NewRow(TypedOlapTuple<Member> distinctDownTuple)
        {
            // The row starts with no cells and only capacity for ColumnCount. Cells must be added
            // to it, and it is not part of the grid until it is passed to AddRow or InsertRow.
            return new ResultsRow(this.ColumnCount) { DownTuple = distinctDownTuple };
        }

        public void AddRow(ResultsRow row) { rows.Add(row); }

        public void InsertRow(int index, ResultsRow row) { rows.Insert(index, row); }

        #region IReadOnlyList<T> Implementation
        public IEnumerator<ResultsRow> GetEnumerator()
        {
            return rows.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return rows.GetEnumerator();
        }

        public int Count { get { return rows.Count; } }

        #endregion

        /// <summary>
        /// Discards every row and column format, keeping the expected row count as the new
        /// capacity.
        /// </summary>
        public void Clear()
        {
            rows = new List<ResultsRow>(expectedRowCount);
            this.ColumnFormats = new List<ColumnFormat>();
        }

        /// <summary>
        /// Rows and their cells are cloned. Through MemberwiseClone, ColumnFormats stays the same
        /// list object as in the original.
        /// </summary>
        public object Clone()
        {
            var newGrid = (ResultsGrid)this.MemberwiseClone();
            newGrid.rows = new List<ResultsRow>(this.rows?.Select(r => (ResultsRow)r.Clone()));
            return newGrid;
        }

        public void ResetNonPersistables()
        {
            foreach (var row in rows)
            {
                foreach (var cell in row)
                {
                    cell.ResetNonPersistables();
                }
            }
            
        }
    }
}
