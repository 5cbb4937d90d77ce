/*
 * Tree node for an as-of-date variable dimension; it behaves as VariableDimensionViewModel and
 * keeps the typed dimension in a field.
 */
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;

namespace QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionTreeView.Variables
{
	public class AsOfDateVariableDimensionViewModel : VariableDimensionViewModel
	{
		private AsOfDateVariableDimension asOfDimension;

		public AsOfDateVariableDimensionViewModel(AsOfDateVariableDimension dimension) : base(dimension)
		{
			this.asOfDimension = dimension;
		}
	}
}
