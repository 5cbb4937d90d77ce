/*
 * Flat selectable node for a data dimension, built for search results and planning scenarios, with
 * no attribute children.
 */
using QuasaRia.Core.Olap.Elements.Dimensions;

namespace QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionTreeView
{
	public class DataDimensionNodeViewModel : DimensionViewModel, ISelectableDimensionTreeItem
	{
		public DataDimensionNodeViewModel(Dimension dimension) : base(dimension)
		{
		}
	}
}
