/*
 * Shared base for top nodes whose Children are attribute nodes: subclasses say where the
 * attributes come from in RefreshChildren, and this class filters them, sorts them by caption and
 * appends them. The constructor and every ShowAllAttributes change rebuild the children.
 */
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionTreeView
{
	public abstract class DimensionWithAttributesTopNodeViewModel : DimensionViewModel, IDimensionTreeViewTopLevelViewModel
	{
		protected Func<Dimension, bool> filter;

		public ObservableCollection<ISelectableDimensionTreeItem> Children { get; } = new ObservableCollection<ISelectableDimensionTreeItem>();

		public DimensionWithAttributesTopNodeViewModel(IHasAttributes dimension, Func<Dimension, bool> filter = null) : base((Dimension)dimension)
		{
			// Stored before RefreshChildren, because the rebuild in the constructor reads the
			// filter through VisibleAttributes.
			this.filter = filter;
			RefreshChildren();
		}

		public override bool ShowAllAttributes
		{
			get
			{
				return base.ShowAllAttributes;
			}
			set
			{
				if (value != ShowAllAttributes)
				{
					base.ShowAllAttributes = value;
					// Rebuilt after the base stores the value, because VisibleAttributes reads
					// ShowAllAttributes.
					RefreshChildren();
					RaisePropertyChanged(() => ShowAllAttributes);
				}
			}
		}

		public override bool Empty
		{
			get
			{
				return !Children.Any();
			}
		}

		protected abstract void RefreshChildren();

		/// <summary>
		/// Appends without clearing, so RefreshChildren must clear Children first.
		/// </summary>
		protected virtual void RefreshAttributes(IEnumerable<AttributeDimension> attributes)
		{
			var visibleAttributes = VisibleAttributes(attributes);

			if (visibleAttributes.Any())
			{
				var attributesModel = from a in visibleAttributes.OrderBy(a => a.Caption)
									  select new AttributeDimensionViewModel(a);

				Children.AddRange(attributesModel);
			}
		}

		protected virtual IEnumerable<AttributeDimension> VisibleAttributes(IEnumerable<AttributeDimension> attributes)
		{
			// A supplied filter replaces the Visible test rather than adding to it, so an
			// attribute with Visible false still shows if the filter accepts it.
			if (!ShowAllAttributes)
			{
				if (filter == null)
				{
					return attributes.Where(a => a.Visible);
				}
				else
				{
					return attributes.Where(d => filter(d));
				}
			}

			return attributes;
		}
	}
}
