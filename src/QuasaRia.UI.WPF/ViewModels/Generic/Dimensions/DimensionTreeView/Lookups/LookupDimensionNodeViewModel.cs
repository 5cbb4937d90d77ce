/*
 * Flat selectable node for a lookup dimension, built for search results instead of the top node
 * with attributes.
 */
using QuasaRia.Core.Olap.Elements.Dimensions;

namespace QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionTreeView.Lookups
{
	public class LookupDimensionNodeViewModel : DimensionViewModel, ISelectableDimensionTreeItem
	{
		public LookupDimensionNodeViewModel(Dimension dimension) : base(dimension)
		{
		}
	}
}
