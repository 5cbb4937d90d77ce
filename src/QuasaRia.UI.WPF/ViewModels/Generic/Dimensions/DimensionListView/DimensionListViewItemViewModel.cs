/*
 * Base item for a dimension list: HasChildren is false unless a subclass overrides it, and Caption
 * and IsSelectable can be set only by subclasses.
 */
using QuasaRia.Core.Olap.Elements.Dimensions;

namespace QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionListView
{
	public class DimensionListViewItemViewModel : QuasaRiaViewModel
	{
		public bool ShowAllAttributes { get; set; }

		public virtual bool HasChildren
		{
			get
			{
				return false;
			}
		}

		public string Caption { get; protected set; }

		public bool IsSelectable { get; protected set; }
	}
}
