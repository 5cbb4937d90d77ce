/*
 * Selectable tree leaf for a calculated dimension; all state and notification come from
 * DimensionViewModel.
 */
using QuasaRia.Core.Olap.Elements.Dimensions;

namespace QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionTreeView.Calculations
{
	public class CalculatedDimensionViewModel : DimensionViewModel, ISelectableDimensionTreeItem
	{
		public CalculatedDimensionViewModel(Dimension dimension) : base(dimension)
		{
		}
	}
}
