/*
 * Top-level node for a lookup dimension that lists its attributes only while ShowAllAttributes is
 * on; otherwise it has no children and Empty is true.
 */
using QuasaRia.Core.Olap.Elements.Dimensions.Lookups;
using System;
using System.Collections.Generic;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using System.Linq;

namespace QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionTreeView.Lookups
{
	public class LookupDimensionTopNodeViewModel : DimensionWithAttributesTopNodeViewModel, IDimensionTreeViewTopLevelViewModel
	{
		public LookupDimensionTopNodeViewModel(LookupDimension dimension, Func<Dimension, bool> filter = null) 
			: base(dimension, filter) 
		{
		}

		protected override void RefreshChildren()
		{
			Children.Clear();

			var lookupDimension = (LookupDimension)Dimension;
			RefreshAttributes(lookupDimension.Attributes);
		}

		/// <summary>
		/// Ignores both the filter and each attribute's Visible flag: it yields either nothing or
		/// every attribute.
		/// </summary>
		protected override IEnumerable<AttributeDimension> VisibleAttributes(IEnumerable<AttributeDimension> attributes)
		{
			if (!ShowAllAttributes)
			{
				return Enumerable.Empty<AttributeDimension>();
			}

			return attributes;
		}
	}
}
