/*
 * Tree node for a connection dimension, marked both selectable and usable at the tree's top level.
 */
using QuasaRia.Core.Olap.Elements.Dimensions;

namespace QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionTreeView.Connections
{
	public class ConnectionDimensionViewModel : DimensionViewModel, ISelectableDimensionTreeItem, IDimensionTreeViewTopLevelViewModel
	{
		public ConnectionDimensionViewModel(Dimension dimension) : base(dimension)
		{
		}
	}
}
