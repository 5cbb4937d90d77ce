/*
 * Top-level node for a data dimension whose children are its attributes; the base constructor and
 * each ShowAllAttributes change call RefreshChildren to rebuild them.
 */
using QuasaRia.Core.Olap.Elements.Dimensions;
using System;

namespace QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionTreeView
{
	public class DataDimensionTopNodeViewModel : DimensionWithAttributesTopNodeViewModel, IDimensionTreeViewTopLevelViewModel
	{
		public DataDimensionTopNodeViewModel(DataDimension dimension, Func<Dimension, bool> filter = null) : base(dimension, filter)
		{
		}

		protected override void RefreshChildren()
		{
			Children.Clear();

			// The cast holds because the constructor accepts only a DataDimension.
			var dataDimension = (DataDimension)Dimension;
			RefreshAttributes(dataDimension.Attributes);
		}
	}
}
