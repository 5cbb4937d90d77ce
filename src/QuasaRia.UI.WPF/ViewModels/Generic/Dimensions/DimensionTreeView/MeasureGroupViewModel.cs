/*
 * Groups measure attributes under one measure group name, with an expansion flag that raises
 * change notification only on real changes.
 */
using QuasaRia.UI.WPF.ViewModels;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionTreeView
{
	public class MeasureGroupViewModel : QuasaRiaViewModel, IDimensionTreeViewTopLevelViewModel
	{
		private bool isExpanded;

		public string MeasureGroupName { get; private set; }

		public bool IsExpanded
		{
			get => this.isExpanded;
			set
			{
				if (this.isExpanded != value)
				{
					this.isExpanded = value;
					RaisePropertyChanged(() => IsExpanded);
				}
			}
		}

		public IEnumerable<AttributeDimensionViewModel> Attributes { get; private set; } = Enumerable.Empty<AttributeDimensionViewModel>();

		public MeasureGroupViewModel(string measureGroupName, IEnumerable<AttributeDimension> attributes)
		{
			Contract.RequiresNotNull(attributes, nameof(attributes));
			MeasureGroupName = measureGroupName;
			// Deferred query: each enumeration of Attributes sorts the given attributes by caption
			// again and builds new AttributeDimensionViewModel objects.
			Attributes = from a in attributes.OrderBy(a => a.Caption)
						 select new AttributeDimensionViewModel(a);
		}
	}
}
