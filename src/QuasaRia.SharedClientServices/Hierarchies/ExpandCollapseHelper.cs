using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Reports.Olap.Results;

namespace QuasaRia.SharedClientServices.Hierarchies
{
    /// <summary>
    /// Finds the hierarchy (expand/collapse) columns of a report result and the depths their rows
    /// can be expanded to; both are empty when the report has hierarchies switched off.
    /// </summary>
    public static class ExpandCollapseHelper
    {
        /// <summary>
        /// Ordinals of the expand/collapse columns, read from the first row.
        /// </summary>
        public static List<int> GetExpandCollapseColumnOrdinals(OlapQueryResult result)
        {
            var firstRow = result.ResultsView?.FirstOrDefault();
            if (firstRow == null)
            {
                return new List<int>();
            }

            return Enumerable.Range(0, firstRow.Count).Where(ordinal => firstRow.Cell(ordinal).IsExpandCollapseColumn).ToList();
        }

        /// <summary>
        /// The distinct depths of the cells in the expand/collapse columns that can be expanded.
        /// </summary>
        public static IEnumerable<int> CalculateHierarchyDepths(OlapQueryResult result)
        {
            var ordinals = GetExpandCollapseColumnOrdinals(result);
            return result.ResultsView.SelectMany(row => ordinals.Select(row.Cell))
                         .Where(cell => cell.ExpandCollapseEnabled)
                         .Select(cell => cell.Depth)
                         .Distinct()
                         .ToList();
        }
    }
}
