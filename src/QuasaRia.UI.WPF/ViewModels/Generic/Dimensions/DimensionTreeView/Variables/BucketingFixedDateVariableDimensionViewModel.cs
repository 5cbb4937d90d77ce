/*
 * Tree node for a bucketing fixed-date variable dimension; it behaves as
 * VariableDimensionViewModel and keeps the typed dimension in a private field.
 */
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;

namespace QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionTreeView.Variables
{
	public class BucketingFixedDateVariableDimensionViewModel : VariableDimensionViewModel
	{
		private BucketingFixedDateVariableDimension bucketingFixedDateVariableDimension;

		public BucketingFixedDateVariableDimensionViewModel(BucketingFixedDateVariableDimension dimension) : base(dimension)
		{
			this.bucketingFixedDateVariableDimension = dimension;
		}
	}
}
