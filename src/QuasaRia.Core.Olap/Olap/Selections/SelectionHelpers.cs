/*
 * Adds extension lookups over a selection list that return the first single-dimension selection
 * bound to a connection dimension or to the measures dimension, or null when the list has none.
 */
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Connections;

namespace QuasaRia.Core.Olap.Selections
{
	public static class SelectionHelpers
	{
		public static SingleDimensionSelection ConnectionSelection( this IEnumerable<ISelection> selections )
		{
			return selections.OfType<SingleDimensionSelection>().FirstOrDefault( s => s.Dimension is ConnectionDimension );
		}

		public static SingleDimensionSelection MeasuresSelection( this IEnumerable<ISelection> selections )
		{
			return selections.OfType<SingleDimensionSelection>().FirstOrDefault( s => s.Dimension is MeasuresDimension );
		}

    }
}
