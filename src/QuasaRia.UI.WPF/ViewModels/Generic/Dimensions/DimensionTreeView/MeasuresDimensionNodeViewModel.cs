/*
 * Node for the measures dimension whose children are measure groups, each holding the measure
 * attributes that share a measure group caption. The constructor and each ShowAllAttributes change
 * rebuild the groups, carrying over the expansion state of groups whose names are still present.
 */
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Generic;
using QuasaRia.UI.WPF.ViewModels;

namespace QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionTreeView
{
	public class MeasuresDimensionNodeViewModel : DimensionViewModel, ISelectableDimensionTreeItem, IDimensionTreeViewTopLevelViewModel
	{
		private MeasuresDimension measuresDimension;
		private Func<Dimension, bool> filter;

		public ObservableCollection<MeasureGroupViewModel> MeasureGroups { get; } = new ObservableCollection<MeasureGroupViewModel>();

		/// <summary>
		/// Hides the base Dimension; the constructor sets both to the same object, so either one
		/// reads the same dimension.
		/// </summary>
		public new Dimension Dimension { get; private set; }

		public MeasuresDimensionNodeViewModel(MeasuresDimension dimension, Func<Dimension, bool> filter = null) : base(dimension)
		{
			Dimension = dimension;
			measuresDimension = dimension;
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
					RefreshChildren();
					RaisePropertyChanged(() => ShowAllAttributes);
				}
			}
		}

		/// <summary>
		/// True when all attributes are shown, when no filter was given, or when the filter accepts
		/// the measures dimension itself.
		/// </summary>
		public bool MatchesFilter
		{
			get
			{
				return this.ShowAllAttributes || this.filter == null || this.filter(Dimension);
			}
		}

		private void RefreshChildren()
		{
			// Expansion state is saved by group name before clearing, so a group that was open
			// stays open after the rebuild.
			var currentMeasuresByMeasureGroupDictionary = MeasureGroups.ToDictionary(mg => mg.MeasureGroupName, mg => mg);
			MeasureGroups.Clear();

			IEnumerable<AttributeDimension> attributes = measuresDimension.VisibleAttributes;
			// Unlike the attribute top nodes, here the filter narrows VisibleAttributes rather
			// than replacing the visibility test.
			if (!ShowAllAttributes && filter != null)
			{
				attributes = attributes.Where(d => filter(d));
			}

			// Show-all switches to the full Attributes list, so hidden measures appear and the
			// filter is bypassed.
			var measureGroups = ShowAllAttributes ? measuresDimension.Attributes : attributes;

			// Only MeasuresAttributeDimension items are grouped; groups follow the order in which
			// each caption first appears.
			var measuresByMeasureGroup = from a in measureGroups.OfType<MeasuresAttributeDimension>()
										 group a by a.MeasureGroupCaption;

			foreach (var measureGroup in measuresByMeasureGroup)
			{
				var measuresModel = new MeasureGroupViewModel(measureGroup.Key, measureGroup.AsEnumerable());
				this.MeasureGroups.Add(measuresModel);

				// For example, if the Sales group was expanded before ShowAllAttributes was
				// toggled, the new Sales group comes back expanded; groups not seen before start
				// collapsed.
				if (currentMeasuresByMeasureGroupDictionary.TryGetValue(measureGroup.Key, out var existing))
				{
					measuresModel.IsExpanded = existing.IsExpanded;
				}
			}
		}

		private string MeasureGroupName(AttributeDimension dimension)
		{
			var uniqueNameParts = dimension.UniqueName.Split(new[] { "." }, StringSplitOptions.RemoveEmptyEntries);

			if (uniqueNameParts.Count() != 3)
			{
				throw new InvalidOperationException("Measures attribute unique name was not in the expected format: [Measures].[MeasureGroupName].[AttributeName].  Value: " + dimension.UniqueName);
			}

			return string.Join(".", uniqueNameParts[0], uniqueNameParts[1]);
		}
	}
}
