/*
 * Selectable tree leaf for an attribute or whitespace dimension, adding nothing to
 * DimensionViewModel beyond its marker interface.
 */
using QuasaRia.Core.Olap.Elements.Dimensions;

namespace QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionTreeView
{
	public class AttributeDimensionViewModel : DimensionViewModel, ISelectableDimensionTreeItem
	{
		public AttributeDimensionViewModel(Dimension dimension) : base(dimension)
		{
		}
	}
}
