/*
 * Tree node for a related-member dimension; it behaves as VariableDimensionViewModel and keeps the
 * typed dimension in a field.
 */
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;

namespace QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionTreeView.Variables
{
	public class RelatedMemberDimensionViewModel : VariableDimensionViewModel
	{
		private RelatedMemberDimension relatedMemberDimension;

		public RelatedMemberDimensionViewModel(RelatedMemberDimension dimension) : base(dimension)
		{
			this.relatedMemberDimension = dimension;
		}
	}
}
