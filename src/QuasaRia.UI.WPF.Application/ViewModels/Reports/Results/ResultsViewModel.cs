using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Reports.Formatting;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.Core.Olap.Reports.Results.Grouping;
using QuasaRia.UI.WPF.ViewModels;

namespace QuasaRia.UI.WPF.Application.ViewModels.Reports.Results
{
    /// <summary>
    /// Represents the backing data of the <see cref="ResultsGrid"/> on the UI
    /// </summary>
    public class ResultsViewModel : QuasaRiaViewModel, IEnumerable<ResultsRowViewModel>
    {
        // A list of all rows in the ResultsView irrespective if they are hidden or not
        private List<ResultsRowViewModel> rows = new List<ResultsRowViewModel>();
        
        // A list of visible rows
        private List<ResultsRowViewModel> visibleRows = new List<ResultsRowViewModel>();
        
        /// <summary>
        /// Zero Handling for the report
        /// </summary>
        public ZeroHandling ZeroHandling { get; private set; }

        /// <summary>
        /// Builds one row view model per result row and a column-to-type map shared by all rows.
        /// </summary>
        public ResultsViewModel(ResultsView resultsView, ZeroHandling zeroHandling)
        {
            rows = new List<ResultsRowViewModel>(resultsView.Count);
            ZeroHandling = zeroHandling;

            var decimalType = typeof(decimal);
        
            // Create a mapping between a Column on the ResultsGrid UI, to its Type, based on the ColumnHeaders
            // This allows column totals whose DataType is different to the column minimums and maximums to work fine.
            var types = new List<Type>(resultsView.Count);
            // One type is added per column header, in column order; this list becomes the
            // cellTypes indexed by each row.
            foreach (var columnHeaderRuntimeData in resultsView.ColumnHeaders)
            {
                // Value columns are always typed as decimal, whatever the data type of the dimension
                // underneath.
                if (columnHeaderRuntimeData.CellType == CellType.Value)
                    types.Add(decimalType);
                else
                {
                    // The first Dimension in the tuple sets the column type; a tuple with no
                    // Dimension gives null here, and the next line then throws.
                    Dimension? dim = columnHeaderRuntimeData.Tuple.OfType<Dimension>().FirstOrDefault();
                    types.Add(dim.DataSourceDataType);
                }
            }
            
            for (int i = 0; i < resultsView.Count; i++)
            {
                ResultsRowView resultsRowView = resultsView[i];
                rows.Add(new ResultsRowViewModel(resultsRowView, types, zeroHandling));
            }

            // Cache visible rows
            visibleRows = new List<ResultsRowViewModel>(rows.Where(r => r.RowVisible)); 
        }

        /// <summary>
        /// Clears each row's cells before dropping the rows, but visibleRows keeps its references
        /// until UpdateVisibleRows runs.
        /// </summary>
        public void Clear()
        {
            rows.ForEach(r => r.Clear());
            rows.Clear();
        }

        public void RefreshValues()
        {
            rows.ForEach(r => r.RefreshValues());
        }

        /// <summary>
        /// Refresh row expanded state when an IRowDynamicObject is collapsed / expanded
        /// </summary>
        public void RefreshExpandedState()
        {
            rows.ForEach(r => r.RefreshExpandedState());
        }

        /// <summary>
        /// Refreshes only the rows covered by the clicked cell's hierarchy node, not every row; the
        /// cell must wrap a DataCellView or the cast throws.
        /// </summary>
        public void RefreshExpandedState(DataCellViewModel dataCellViewModel)
        {
            HierarchyRuntimeData hierarchyRunTimeData = ((DataCellView)dataCellViewModel.Cell).HierarchyData;

            int lowestIndex = int.MaxValue;
            int highestIndex = int.MinValue;

            FindMinMaxIndexesRecursively(hierarchyRunTimeData, ref lowestIndex, ref highestIndex);
                    
            // Clamps the range to the row list; e.g. indexes 5..40 with 30 rows refresh rows
            // 5..29.
            lowestIndex = Math.Max(0, lowestIndex);
            highestIndex = Math.Min(rows.Count - 1, highestIndex);

            for (var i = lowestIndex; i <= highestIndex; i++)
            {
                rows[i].RefreshExpandedState();
            }
        }
        
        /// <summary>
        /// Enumeration yields only the cached visible rows, so the grid never sees hidden rows.
        /// </summary>
        public IEnumerator<ResultsRowViewModel> GetEnumerator() => visibleRows.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => visibleRows.GetEnumerator();

        /// <summary>
        /// Updates the list of visible rows based on current row visibility
        /// </summary>
        public void UpdateVisibleRows()
        {
            visibleRows.Clear();

            foreach (var row in rows)
            {
                if (row.RowVisible)
                {
                    visibleRows.Add(row);
                }
            }
        }

        /// <summary>
        /// Finds the lowest and highest indexes of a HierarchyRunTime object, by doing a (depth first) recursive search
        /// </summary>
        /// <param name="hierarchyRunTimeData"></param>
        /// <param name="lowestIndex"></param>
        /// <param name="highestIndex"></param>
        private void FindMinMaxIndexesRecursively(HierarchyRuntimeData hierarchyRunTimeData, ref int lowestIndex, ref int highestIndex)
        {
            // Recurses only into the first and last child, which is enough provided children are
            // in index order; middle children widen the range only through those ends.
            Contract.RequiresNotNull(hierarchyRunTimeData, nameof(hierarchyRunTimeData));

            lowestIndex = Math.Min(lowestIndex, hierarchyRunTimeData.Index);
            highestIndex = Math.Max(highestIndex, hierarchyRunTimeData.Index);

            // A node without leaves ends the recursion and adds only its own index.
            if (!hierarchyRunTimeData.HasLeaves)
            {
                return;
            }

            FindMinMaxIndexesRecursively(hierarchyRunTimeData.Children[0], ref lowestIndex, ref highestIndex);
            FindMinMaxIndexesRecursively(hierarchyRunTimeData.Children[hierarchyRunTimeData.Children.Count - 1], ref lowestIndex, ref highestIndex);
        }
    }
}
