/*
 * Derives left-to-right dimension positions from column ordinals and from header order.
 * DimensionOrder maps each column's first Dimension element to that column's Ordinal.
 * DimensionsToTheRight builds on this map to list the dimensions placed after a given one.
 * DimensionIndex finds a dimension's position in a header list. The ColumnDefinitionCollection
 * overloads use only the visible columns, taken from AllColumns.
 */
using System.Collections.Generic;
using System.Linq;

using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Reports.Olap.Results;

namespace QuasaRia.Core.Reports.Olap.Columns
{
    /// <summary>
    /// This class provides methods for working with the Right Edge.
    /// </summary>
    public static class ColumnExtensions
    {
        public static Dictionary<Dimension, int> DimensionOrder(this IEnumerable<ColumnDefinition> columnDefinitions)
        {
            Contract.RequiresNotNull(columnDefinitions, nameof(columnDefinitions));

            var result = new Dictionary<Dimension, int>();
            foreach (var column in columnDefinitions)
            {
                // Columns with no Dimension element are skipped; when two columns share a
                // dimension, the later one in the sequence wins.
                if (column.Tuple.OfType<Dimension>().FirstOrDefault() is Dimension dimension)
                {
                    result[dimension] = column.Ordinal;
                }
            }

            return result;
        }

        public static Dictionary<Dimension, int> DimensionOrder(this ColumnDefinitionCollection columnDefinitions)
        {
            return columnDefinitions.AllColumns.Where(c => c.ColumnVisible).AsEnumerable().DimensionOrder();
        }

        public static IEnumerable<Dimension> DimensionsToTheRight(this IEnumerable<ColumnDefinition> columnDefinitions, Dimension dimension)
        {
            Contract.RequiresNotNull(columnDefinitions, nameof(columnDefinitions));
            Contract.RequiresNotNull(dimension, nameof(dimension));

            var result = new List<Dimension>();

            var dimensionOrder = columnDefinitions.DimensionOrder();
            // An unknown dimension gives an empty result. Example: with ordinals A: 0, B: 2, C: 1,
            // the dimensions to the right of A are C then B.
            if (dimensionOrder.TryGetValue(dimension, out int dimensionIndex))
            {
                result.AddRange(
                    dimensionOrder
                        .Where(d => d.Value > dimensionIndex)
                        .OrderBy(kvp => kvp.Value)
                        .Select(kvp => kvp.Key)
                );
            }

            return result;
        }

        public static IEnumerable<Dimension> DimensionsToTheRight(this ColumnDefinitionCollection columnDefinitions, Dimension dimension)
        {
            return columnDefinitions.AllColumns.Where(c => c.ColumnVisible).AsEnumerable().DimensionsToTheRight(dimension);
        }

        public static int DimensionIndex(this IEnumerable<ColumnHeader> columnHeaders, Dimension dimension)
        {
            Contract.RequiresNotNull(columnHeaders, nameof(columnHeaders));
            Contract.RequiresNotNull(dimension, nameof(dimension));

            var result = -1;
            // The loop stops at the first header whose first Dimension element equals the
            // dimension; -1 means none matched.
            for (var i = 0; result == -1 && i < columnHeaders.Count(); i++)
            {
                if (columnHeaders.ElementAt(i).Tuple.OfType<Dimension>().FirstOrDefault() == dimension)
                {
                    result = i;
                }
            }

            return result;
        }
    }
}
