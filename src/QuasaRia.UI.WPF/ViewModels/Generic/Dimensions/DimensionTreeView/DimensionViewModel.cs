/*
 * Base for the dimension tree nodes: it wraps one non-null Dimension and exposes selection,
 * expansion and show-all-attributes flags that raise change notification only on real changes. The
 * two static factories map a Dimension's runtime type to the matching node class. Create gives
 * data and lookup dimensions expandable top nodes with attribute children and passes every other
 * type to CreateSearchResultViewModel, which builds flat nodes and throws for types it does not
 * handle.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Dimensions.Bucketing.Dates;
using QuasaRia.Core.Olap.Elements.Dimensions.Connections;
using QuasaRia.Core.Olap.Elements.Dimensions.Lookups;
using QuasaRia.Core.Olap.Elements.Dimensions.Planning;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionTreeView.Bucketing;
using QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionTreeView.Calculations;
using QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionTreeView.Connections;
using QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionTreeView.Lookups;
using QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionTreeView.Variables;
using System;

namespace QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionTreeView
{
	public abstract class DimensionViewModel : QuasaRiaViewModel, IDimensionTreeViewTopLevelViewModel
	{
		private bool isSelected;
		private bool isExpanded;
		private bool showAllAttributes;

		public Dimension Dimension { get; private set; }

		public bool IsSelected
		{
			get { return isSelected; }
			set
			{
				if (isSelected != value)
				{
					isSelected = value;
					RaisePropertyChanged(() => IsSelected);
				}
			}
		}

		public virtual bool IsExpanded
		{
			get { return isExpanded; }
			set
			{
				if (isExpanded != value)
				{
					isExpanded = value;
					RaisePropertyChanged(() => IsExpanded);
				}
			}
		}

		/// <summary>
		/// Virtual so that nodes with children can rebuild them when the flag changes; the base
		/// only stores the value and notifies.
		/// </summary>
		public virtual bool ShowAllAttributes
		{
			get
			{
				return showAllAttributes;
			}
			set
			{
				if (showAllAttributes != value)
				{
					showAllAttributes = value;
					RaisePropertyChanged(() => ShowAllAttributes);
				}
			}
		}

		/// <summary>
		/// False here; DimensionWithAttributesTopNodeViewModel overrides it to report whether it
		/// has no children.
		/// </summary>
		public virtual bool Empty { get; }

		public DimensionViewModel(Dimension dimension)
		{
			Contract.RequiresNotNull(dimension, nameof(dimension));

			Dimension = dimension;
		}

		/// <summary>
		/// Picks the node class by runtime type; the filter reaches only nodes that list
		/// attributes, which use it to pick which ones to show.
		/// </summary>
		public static DimensionViewModel Create(Dimension dimension, bool isSelected = false, Func<Dimension, bool> filter = null)
		{
			// Tested before DataDimension, so a planning scenario dimension that is also a
			// DataDimension gets a flat node with no attribute children.
			if (dimension is PlanningScenarioDimension)
			{
				return new DataDimensionNodeViewModel(dimension) { IsSelected = isSelected };
			}

			if (dimension is DataDimension dataDimension)
			{
				return new DataDimensionTopNodeViewModel(dataDimension, filter) { IsSelected = isSelected };
			}
			else if (dimension is LookupDimension lookupDimension)
			{
				return new LookupDimensionTopNodeViewModel(lookupDimension, filter) { IsSelected = isSelected };
			}

			// Any other type, including MeasuresDimension, gets the same node a search result
			// would.
			return CreateSearchResultViewModel(dimension, isSelected, filter);
		}

		/// <summary>
		/// Builds flat nodes, so here even a DataDimension gets a DataDimensionNodeViewModel rather
		/// than a top node; branch order matters because the first matching type test wins.
		/// </summary>
		public static DimensionViewModel CreateSearchResultViewModel(Dimension dimension, bool isSelected = false, Func<Dimension, bool> filter = null)
		{
			if (dimension is DataDimension)
			{
				return new DataDimensionNodeViewModel(dimension) { IsSelected = isSelected };
			}
			else if (dimension is MeasuresDimension measuresDimension)
			{
				return new MeasuresDimensionNodeViewModel(measuresDimension, filter) { IsSelected = isSelected };
			}
			else if (dimension is AttributeDimension || dimension is WhitespaceDimension)
			{
				return new AttributeDimensionViewModel(dimension);
			}
			else if (dimension is LookupDimension)
			{
				return new LookupDimensionNodeViewModel(dimension) { IsSelected = isSelected };
			}
			else if (dimension is ConnectionDimension)
			{
				return new ConnectionDimensionViewModel(dimension);
			}
			else if (dimension is RelatedMemberDimension relatedMemberDimension)
			{
				// The related-member, as-of-date and bucketing fixed-date tests come before the
				// VariableDimension test, so if those types derive from it they still get their
				// own view models.
				return new RelatedMemberDimensionViewModel(relatedMemberDimension);
			}
			else if (dimension is AsOfDateVariableDimension asOfDimension)
			{
				return new AsOfDateVariableDimensionViewModel(asOfDimension);
			}
			else if (dimension is BucketingFixedDateVariableDimension bucketingDimension)
			{
				return new BucketingFixedDateVariableDimensionViewModel(bucketingDimension);
			}
			else if (dimension is VariableDimension)
			{
				return new VariableDimensionViewModel(dimension);
			}
			else if (dimension is DateBucketingDimension)
			{
				return new BucketingDimensionViewModel(dimension);
			}
			else if (dimension is AgingDateBucketingDimension)
			{
				return new BucketingDimensionViewModel(dimension);
			}
			else if (dimension is CalculatedDimension)
			{
				return new CalculatedDimensionViewModel(dimension);
			}

			// Reached for any type not listed above; the message carries the runtime type name.
			throw new NotImplementedException("Cannot create DimensionModel for dimension type: " + dimension.GetType().Name);
		}
	}
}
