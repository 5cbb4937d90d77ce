/*
 * Holds the outcome of an OLAP query: a raw grid of rows and cells, the column headers,
 * statistics, planning cells and the report spec. A ResultsView over the grid and headers is built
 * only by RefreshResultsView and must be rebuilt after the grid or headers change. Clear and Clone
 * both drop the view. DownMembers relies on the headers lining up with a row's cells by position.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.Results;
using QuasaRia.Core.Olap.Reports.Results.Grid;
using QuasaRia.Core.Reports.Olap.Columns;
using System.Linq;
using QuasaRia.Core.Statistics;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Reports.Olap.Results;

namespace QuasaRia.Core.Reports.Olap.Results
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class OlapQueryResult : IReportResult, ICloneable
    {
        #region Properties - Public

        [JsonProperty]
        public ResultsGrid RawDataGrid
        {
            get;
            private set;
        } = new ResultsGrid(1, 1);

        [JsonProperty]
        public List<ColumnHeader> ColumnHeaders { get; private set; }
            = new List<ColumnHeader>();

        [JsonProperty]
        public List<IResultStatistic> Statistics { get; set; }
            = new List<IResultStatistic>();

        /// <summary>
        /// Gets the results view of this instance.
        /// </summary>
        public ResultsView ResultsView { get; private set; }

        /// <summary>
        /// Gets the size of the result: number of rows (headers are not counted)
        /// </summary>
        public int SizeOfResult
        {
            get
            {
                var view = ResultsView;
                // Zero until RefreshResultsView has run, and again after Clear, even if the raw
                // grid holds rows.
                if (view == null)
                    return 0;
                return view.Count();
            }
        }

        public virtual bool HasResult
        {
            // A null grid makes the comparison false, so no grid counts as no result.
            get { return RawDataGrid?.RowCount > 0; }
        }

        public OlapReportSpec ReportSpec { get; private set; }

        public Dictionary<OlapTuple, PlanningCell> PlanningCells { get; set; } = new Dictionary<OlapTuple, PlanningCell>();

        public bool ReportCancelled { get; set; }

        #endregion


        #region Constructor

        /// <summary>
        /// </summary>
        /// <exception cref="ContractException">Thrown when null argument</exception>
        public OlapQueryResult(OlapReportSpec reportSpec)
        {
            Contract.RequiresNotNull(reportSpec, nameof(reportSpec));

            ReportSpec = reportSpec;
        }

        /// <summary>
        /// ReportSpec stays null with this constructor.
        /// </summary>
        public OlapQueryResult() { }

        #endregion


        #region Methods - Public

        /// <exception cref="ArgumentException">Thrown when rowCount or columnCount is &lt; 0</exception>
        public void InitializeResultGrid(int rowCount, int columnCount)
        {
            Contract.Requires<ArgumentException>(rowCount >= 0,
                "rowCount must not be a negative number");
            Contract.Requires<ArgumentException>(columnCount >= 0,
                "columnCount must not be a negative number");

            // Both the headers and the grid are replaced, so any existing ResultsView still refers
            // to the old ones until RefreshResultsView is called again.
            ColumnHeaders = new List<ColumnHeader>(columnCount);
            RawDataGrid = new ResultsGrid(rowCount, columnCount);
        }

        public void RefreshResultsView(bool hideColumnsWithoutData)
        {
            // Reads the current grid and headers; hideColumnsWithoutData is passed through to
            // decide which columns the view includes.
            ResultsView = new ResultsView(RawDataGrid, ColumnHeaders, hideColumnsWithoutData);
        }

        public void Clear()
        {
            RawDataGrid?.Clear();
            Statistics?.Clear();
            // The view is disposed and set to null, so SizeOfResult reads 0 until the view is
            // refreshed.
            ResultsView?.Dispose();
            ResultsView = null;
            ColumnHeaders?.Clear();
        }

        public object Clone()
        {
            // MemberwiseClone shares ReportSpec and PlanningCells with the original; the grid and
            // each header are cloned, and Statistics becomes a new list over the same statistic
            // objects.
            var clone = (OlapQueryResult)this.MemberwiseClone();
            clone.RawDataGrid = (ResultsGrid) RawDataGrid?.Clone();
            if (ColumnHeaders != null)
                clone.ColumnHeaders = new List<ColumnHeader>(ColumnHeaders.Select(c => (ColumnHeader) c.Clone()));
            if (Statistics != null)
                clone.Statistics = new List<IResultStatistic>(Statistics);
            // The clone gets no view; call RefreshResultsView on it before use.
            clone.ResultsView = null;
            return clone;
        }

        /// <param name="dimension">The dimension for the search</param>
        public int DimensionIndex(Dimension dimension)
        {
            return ColumnHeaders.DimensionIndex(dimension);
        }

        /// <summary>
        /// Concatenates the tuples of all cells in this row whose column header
        /// has the CellType 'Label'.
        /// </summary>
        /// <returns>
        /// An OlapTuple, which can be empty if no column header has the CellType 'Label'.
        /// </returns>
        public OlapTuple DownMembers(ResultsRow row)
        {
            var aggregate = new OlapTuple();

            for (var colIdx = 0; colIdx < row.Count(); colIdx++)
            {
                // The header at position colIdx is taken as the header of the row's cell at the
                // same position, so the row must not have more cells than there are headers; e.g.
                // for headers Label, Label, Value, the first two cells' tuples are concatenated.
                if (ColumnHeaders[colIdx].CellType == CellType.Label)
                {
                    aggregate.AddRange(row[colIdx].Tuple);
                }
            }
            return aggregate;
        }

        public void ResetNonPersistables()
        {
            RawDataGrid.ResetNonPersistables();
        }

        #endregion
    }
}
