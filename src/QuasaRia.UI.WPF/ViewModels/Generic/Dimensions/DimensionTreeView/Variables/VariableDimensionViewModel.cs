/*
 * Selectable top-level tree node for variable dimensions, and the base for the specific variable
 * node classes.
 */
using QuasaRia.Core.Olap.Elements.Dimensions;

namespace QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionTreeView.Variables
{
	public class VariableDimensionViewModel : DimensionViewModel, ISelectableDimensionTreeItem, IDimensionTreeViewTopLevelViewModel
	{
		public VariableDimensionViewModel(Dimension dimension) : base(dimension)
		{
		}
	}
}
