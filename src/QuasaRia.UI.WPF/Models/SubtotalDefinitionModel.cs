/*
 * Editable view of a subtotal Level. Caption and Dimension are copied at construction and edited
 * locally, while Visible reads and writes straight through to the level. The constructor takes the
 * level's own format, or builds a default one for the axis, and wraps it in a FormatViewModel. For
 * row subtotals whose report has a measures dimension on the across axis, it records the level's
 * current aggregation for each measure member in the column tuples. SetAggregationForMember
 * changes only that local map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.Formatting;
using QuasaRia.Core.Olap.Reports.Formatting.Columns;
using QuasaRia.Core.Olap.Reports.Formatting.Rows.Subtotals;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.ViewModels.Formatting;

namespace QuasaRia.UI.WPF.Models
{
	public class SubtotalDefinitionModel : NotificationObject
	{
		private Dimension dimension;
		/// <summary>
		/// Stays empty for across-axis subtotals and for reports without measures across.
		/// </summary>
		private Dictionary<Member, Aggregation> measureAggregations = new Dictionary<Member, Aggregation>();

		public Level SubtotalDefinition { get; private set; }

		private string caption;

		[TrackChangeProperty]
		public string Caption
		{
			get { return caption; }
			set
			{
				// Unlike Visible, raises a notification even when the value is unchanged.
				caption = value;
				RaisePropertyChanged(() => Caption);
			}
		}

		[TrackChangeProperty]
		public Dimension Dimension
		{
			get => dimension;
			set
			{
				dimension = value;
				RaisePropertyChanged(() => Dimension);
			}
		}

		public FormatViewModel Format { get; set; }

		[TrackChangeProperty]
		public bool Visible
		{
			get => ((OlapElement)SubtotalDefinition).Visible;
			set
			{
				if (Visible != value)
				{
					((OlapElement)SubtotalDefinition).Visible = value;
					RaisePropertyChanged(() => Visible);
				}
			}
		}

		public bool HasMeasureAggregations => measureAggregations.Any();

		/// <summary>
		/// For example, {Sales: Sum, Qty: Average} gives true, while all Sum, or an empty map,
		/// gives false.
		/// </summary>
		public bool CustomAggregationsDefined => measureAggregations.Any(a => a.Value != Aggregation.Sum);

		/// <summary>
		/// A copy built on each read; changing the list does not change the model.
		/// </summary>
		public List<KeyValuePair<Member, Aggregation>> AllMeasureAggregations => measureAggregations.ToList();


		public SubtotalDefinitionModel(OlapReport report, Level subtotalDefinition, bool isAcrossAxis)
		{
			Contract.RequiresNotNull(report, nameof(report));
			Contract.RequiresNotNull(subtotalDefinition, nameof(subtotalDefinition));

			SubtotalDefinition = subtotalDefinition;
			dimension = SubtotalDefinition.Dimension;
			caption = SubtotalDefinition.Caption;
			var format = subtotalDefinition.Format;
			if (format == null)
			{
				if (isAcrossAxis)
				{
					// The default column format is placed on the subtotal's own dimension.
					format = new ColumnFormat { PlacementTuple = new OlapTuple { subtotalDefinition.Dimension } };
				}
				else
				{
					format = new SubtotalRowFormat();
				}
			}
 
			Format = FormatViewModel.Create(format, report);

			if (isAcrossAxis == false)
			{
				if (report.AcrossAxis.Dimensions.Any(d => d is MeasuresDimension))
				{
					var validMeasureMembers = new UniqueList<Member>();
					foreach (var column in report.AcrossAxis.ColumnDefinitions.AllColumns)
					{
						// Takes the first tuple element from the measures dimension; columns
						// without one add nothing.
						var tupleLevelMember = column.Tuple.FirstOrDefault(m => ((Member)m).Dimension is MeasuresDimension);
						if (tupleLevelMember != null)
						{
							validMeasureMembers.Add((Member)tupleLevelMember);
						}
					}

					foreach (var member in validMeasureMembers)
					{
						// The indexer overwrites, so a measure found in several columns ends up
						// with a single entry.
						this.measureAggregations[member] = SubtotalDefinition.GetAggregationForMeasureMember(member);
					}
				}
			}
		}

		public void SetAggregationForMember(Member member, Aggregation aggregation)
		{
			// Adds or replaces an entry but notifies only CustomAggregationsDefined. Bindings to
			// HasMeasureAggregations or AllMeasureAggregations are not refreshed.
			this.measureAggregations[member] = aggregation;
			RaisePropertyChanged(() => CustomAggregationsDefined);
		}
	}
}
