/*
 * Represents one row of a result grid as an ordered list of DataCell columns indexed by position.
 * It also carries the row's down tuple, row format and applied style. Cells are appended with Add
 * in column order, and the row can be enumerated, indexed and deep-cloned. JSON serialization is
 * opt-in, so the cells, style and RowFormat are saved while DownTuple is not.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Elements.Members;
using Newtonsoft.Json;
using QuasaRia.Core.Olap.Reports.Formatting.Rows;
using QuasaRia.Core.Olap.Reports.Formatting;

namespace QuasaRia.Core.Olap.Reports.Results.Grid
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ResultsRow : IEnumerable<DataCell>, ICloneable
    {
        [JsonProperty]
        private List<DataCell> rowData;

        [JsonProperty]
        private FormatStyle appliedFormatStyle;

        /// <summary>
        /// Gets the IEnumerable collection of data cells from the Row
        /// </summary>
        public IEnumerable<DataCell> Columns { get { return rowData; } }

        public TypedOlapTuple<Member> DownTuple { get; set; }

        [JsonProperty]
        public RowFormat RowFormat { get; set; }

        /// <summary>
        /// Provides access to a data cell via its column index.
        /// </summary>
        /// <param name="columnIndex">The index of the column to retreive</param>
        /// <returns>The data cell at the specified index</returns>
        public DataCell this[int columnIndex]
        {
            // The index must fall within the cells already added; the capacity given to the
            // constructor does not create any cells.
            get { return rowData[columnIndex]; }
            set 
            { 
                Contract.RequiresNotNull(value, "value");
                rowData[columnIndex] = value;
            }
        }

        /// <summary>
        /// True only when every cell is visible, which also makes it true for a row with no cells.
        /// </summary>
        public bool RowVisible { get { return this.Columns.All(c => c.Visible); } }

        public FormatStyle AppliedFormatStyle
        {
            get { return appliedFormatStyle; }
            set { appliedFormatStyle = value; }
        }

        public ResultsRow(int columnCount)
        {
            Contract.Requires<ArgumentException>(columnCount >= 0, "The number of columns must be greater than or equal to 0.");

            rowData = new List<DataCell>(columnCount);
        }

        #region IEnumerable<DataCell> Implementation
        
        public void Add(DataCell cell)
        {
            Contract.RequiresNotNull(cell, "cell");
            rowData.Add(cell);
        }

        public IEnumerator<DataCell> GetEnumerator()
        {
            return this.Columns.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.Columns.GetEnumerator();
        }

        #endregion

        public object Clone()
        {
            var newRow = (ResultsRow)this.MemberwiseClone();
            // Cells are cloned one by one, while DownTuple, RowFormat and the applied style remain
            // shared with the original.
            newRow.rowData = new List<DataCell>(rowData?.Select(r => (DataCell)r.Clone()));
            return newRow;
        }
    }
}
