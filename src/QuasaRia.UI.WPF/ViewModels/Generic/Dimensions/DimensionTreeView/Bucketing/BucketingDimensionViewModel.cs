/*
 * Tree node for date and aging bucketing dimensions, usable both as a selectable item and at the
 * tree's top level.
 */
using QuasaRia.Core.Olap.Elements.Dimensions;

namespace QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionTreeView.Bucketing
{
	public class BucketingDimensionViewModel : DimensionViewModel, ISelectableDimensionTreeItem, IDimensionTreeViewTopLevelViewModel
	{
		public BucketingDimensionViewModel(Dimension dimension) : base(dimension)
		{
		}
	}
}
