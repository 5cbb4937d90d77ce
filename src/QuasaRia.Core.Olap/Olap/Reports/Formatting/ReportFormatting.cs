/*
 * Resolves the display formatting for an OLAP report grid and stores it as JSON alongside the
 * report. The stored data is an ordered list of placed formats (column, column-header, cell and
 * conditional-row formats) plus a set of default formats keyed by DefaultFormatType.
 * ApplyFormattingToQueryResult builds one merged ColumnFormat per column header. It then gives
 * each row a row style from rollup members, parent-child hierarchy data and conditional row
 * formats. Finally it combines column, row and cell styles and the default borders into an
 * EffectiveFormatStyle on every DataCell. ResetNonPersistables drops formats that cannot be
 * rebuilt and ensures every required default format exists; ApplyPredefinedStyle, DefaultFormat
 * and ColumnFormat look those defaults up and dereference them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Humanizer;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.Formatting.Alignment;
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats.Booleans;
using QuasaRia.Core.Olap.Reports.Formatting.Cells;
using QuasaRia.Core.Olap.Reports.Formatting.Columns;
using QuasaRia.Core.Olap.Reports.Formatting.Conditionals;
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats;
using QuasaRia.Core.Olap.Reports.Formatting.Defaults;
using QuasaRia.Core.Olap.Reports.Formatting.Fonts;
using QuasaRia.Core.Olap.Reports.Formatting.Rows;
using QuasaRia.Core.Olap.Reports.Formatting.Rows.Conditionals;
using QuasaRia.Core.Olap.Reports.Formatting.Rows.Hierarchies;
using QuasaRia.Core.Olap.Reports.Formatting.Rows.Subtotals;
using QuasaRia.Core.Olap.Reports.Results;
using QuasaRia.Core.Olap.Reports.Results.Grid;
using QuasaRia.Core.Olap.Reports.Results.Grouping;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.Core.Reports.Plugins;
using QuasaRia.Core.Security.ClaimTypes.Planning;
using QuasaRia.Core.Serialization.Reports;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using QuasaRia.Core.CommonInterfaces.Application;
using QuasaRia.Core.Olap.Elements.Members.Hierarchies;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Validation;
using QuasaRia.Core.Olap.Reports.Formatting.Borders;
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats.Numerics;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Statistics;

namespace QuasaRia.Core.Olap.Reports.Formatting
{
	/// <summary>
	/// Opt-in serialization: only members marked JsonProperty are written and read, so the logger
	/// and computed properties are never persisted.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	[PluginPriority(ReportFormatting.PluginPriorityValue)]
	public class ReportFormatting : IPersistable
	{
		public const int MaximumDecimalPlaces = 20;
		private const double PluginPriorityValue = 100;
		/// <summary>
		/// ARGB hex fill used for planning input cells, both by InitializeDefaultFormats and by the
		/// styles built in ApplyPredefinedStyle.
		/// </summary>
		private const string PlanningInputCellsDefaultFillColor = "#FFFFF2CC";

		/// <summary>
		/// Not serialized, so ResetNonPersistables fetches it again from the container.
		/// </summary>
		private ILogger<ReportFormatting> logger = IocContainer.Instance.Get<ILogger<ReportFormatting>>();
		/// <summary>
		/// Order is significant: GetCellFormat and GetConditionalRowFormat fold matches in this
		/// order, and SavePlacedFormat keeps a replaced format at its old index.
		/// </summary>
		[JsonProperty] private List<Format> formatsInPriorityOrder = new List<Format>();
		/// <summary>
		/// At most one entry per DefaultFormatType is expected; every lookup takes only the first
		/// match.
		/// </summary>
		[JsonProperty] private List<DefaultFormat> defaultFormats = new List<DefaultFormat>();
		[JsonProperty] private int frozenColumnCount;
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)] private bool showGridLines = true;
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)] private bool showAlternateRowColors = true;
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)] private bool showZerosInColumnTotals = true;
		[JsonProperty] private string gridLineColor = "#FFD3D3D3";
		[JsonProperty] private string alternatingRowColor = "#FFFAFAD2";

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
		private bool removePercentageOnPercentageValues = true;

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
		public bool ShowZerosInTotals { get; set; } = true;

		/// <summary>
		/// The setter stores the value directly, without validation.
		/// </summary>
		public bool ShowGridLines { get => showGridLines; set => showGridLines = value; }

		public string GridLineColor
		{
			get => gridLineColor;
			set
			{
				// Rejects any value that ColorCodes.ValidateArgbColorCode does not accept;
				// ApplyPredefinedStyle writes the backing field directly and so skips this check.
				Contract.Requires<ArgumentException>(ColorCodes.ValidateArgbColorCode(value),
					$"'{value}' is not a valid color code");
				gridLineColor = value;
			}
		}

		public bool ShowAlternateRowColors { get => showAlternateRowColors; set => showAlternateRowColors = value; }

		public string AlternatingRowColor
		{
			get => alternatingRowColor;
			set
			{
				Contract.Requires<ArgumentException>(ColorCodes.ValidateArgbColorCode(value),
					$"'{value}' is not a valid color code");
				alternatingRowColor = value;
			}
		}

		public bool ShowZerosInColumnTotals { get => showZerosInColumnTotals; set => showZerosInColumnTotals = value; }

		/// <summary>
		/// Unlike the other zero flags this one has no initializer, so a new instance starts with
		/// false.
		/// </summary>
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
		public bool ShowZerosInDetailRows { get; set; }

		/// <summary>
		/// Builds a new snapshot on each read, mapping ShowZerosInTotals to the row-total setting.
		/// </summary>
		public ZeroHandling ZeroHandling => new ZeroHandling
											{
												ShowZerosInRowTotals		= ShowZerosInTotals,
												ShowZerosInColumnTotals	= ShowZerosInColumnTotals,
												ShowZerosInDetailRows	= ShowZerosInDetailRows
											};

		public int FrozenColumnCount
		{
			get => frozenColumnCount;
			set
			{
				// Rejects negative counts; zero is accepted.
				Contract.Requires<ArgumentException>(value >= 0, "FrozenColumnCount must be a positive number.");
				frozenColumnCount = value;
			}
		}

		/// <summary>
		/// Lazily yields Clone() of each stored format on every enumeration, so callers receive the
		/// cloned objects rather than the list entries themselves.
		/// </summary>
		public IEnumerable<Format> FormatsInOrder => formatsInPriorityOrder.Select(f => (Format)f.Clone());

		public IEnumerable<DefaultFormat> DefaultFormats => defaultFormats.Select(f => (DefaultFormat)f.Clone());

		public bool RemovePercentageOnPercentageValues
		{
			get => removePercentageOnPercentageValues;
			set => removePercentageOnPercentageValues = value;
		}

		/// <summary>
		/// True when any format that carries conditional formats has at least one whose selection
		/// mode is something other than Values.
		/// </summary>
		public bool HasMemberConditionalFormatting =>
			formatsInPriorityOrder.OfType<IHasConditionalFormats>().Any(f => f.ConditionalFormats.Any(c => c.SelectionMode != ConditionalFormatSelectionMode.Values));

		public FormatStyle PlanningInputCellFormatStyle
		{
			get
			{
				// Returns the stored PlanningInput style instance (not a clone) only when the
				// running application's claims include the planning Submit claim; it returns null
				// without that claim or when no PlanningInput default exists.
				if (ApplicationInfo.Instance?.ApplicationClaims?.HasClaim(new PlanningClaimTypes().Submit) == true)
					return defaultFormats.FirstOrDefault(f => f.FormatType == DefaultFormatType.PlanningInput)?.FormatStyle;
				else
					return null;
			}
		}

		/// <summary>
		/// Names of the predefined looks accepted by ApplyPredefinedStyle; the Description
		/// attributes hold the display text.
		/// </summary>
		public enum Stylings
		{
			[Description("None")]
			None,
			[Description("Classic (Reporting)")]
			ClassicReporting,
			[Description("Classic (Transactional)")]
			ClassicTransactional,
			[Description("Accounting")]
			Accounting,
			[Description("Paper")]
			Paper,
			[Description("Subtle (Transactional)")]
			SubtleTransactional
		}

		/// <summary>
		/// Rebuilds the five default formats from fresh style objects and sets grid-line and
		/// alternate-row settings for the chosen look. Precondition: Column, LabelColumn,
		/// DefaultColumnHeader, ValueColumn and PlanningInput defaults must already exist, with
		/// ValueColumn held as a DefaultColumnFormat; otherwise the assignments below throw.
		/// </summary>
		public void ApplyPredefinedStyle(Stylings styleEnum)
		{
			#region Object Creation

			// One font and one border instance are assigned to several of the styles below.
			Font defaultFont						= new Font();
			Border defaultBorder					= new Border();
			// Despite its name this format has two decimal places, a minus sign and thousands
			// separators; Accounting and Paper swap it for noDecimalFormat.
			NumericDataFormat threeDecimalFormat	= new NumericDataFormat
													{
														DecimalPlaces				= 2,
														NegativeValueIndicator		= NegativeValueIndicator.MinusSign,
														UseThousandsSeparator		= true
													};
			// Zero decimals with negatives shown in parentheses, used by the Accounting and Paper
			// looks.
			NumericDataFormat noDecimalFormat = new NumericDataFormat
												{
													DecimalPlaces				= 0,
													NegativeValueIndicator		= NegativeValueIndicator.Parentheseis,
													UseThousandsSeparator		= true
												};

			FormatStyle defaultThreeDecimal	= new FormatStyle {Font = defaultFont, Border = defaultBorder};
			FormatStyle alignLeft			= new FormatStyle {Font = defaultFont, Border = defaultBorder, HorizontalAlignment = HorizontalAlignment.Left};

			FormatStyle defaultLabel		= new FormatStyle {Font = defaultFont, Border = defaultBorder};
			FormatStyle defaultColumn		= new FormatStyle {Font = defaultFont, Border = defaultBorder, DataFormat = threeDecimalFormat, HorizontalAlignment = HorizontalAlignment.Right};

			//Lets just make this it's own style now
			FormatStyle planningInputCell	= new FormatStyle() {FillColorArgb = PlanningInputCellsDefaultFillColor};

			#endregion

			// None and ClassicReporting share one branch; any value outside the enum returns
			// before any default format is touched.
			switch (styleEnum)
			{
				case Stylings.None:
				case Stylings.ClassicReporting:
					showGridLines = false;
					showAlternateRowColors = false;
					break;
				// The color literals here match the field initializers, so ClassicTransactional
				// restores the out-of-the-box grid and alternating-row colors.
				case Stylings.ClassicTransactional:
					showGridLines = true;
					showAlternateRowColors = true;
					alternatingRowColor = "#FFFAFAD2";
					gridLineColor = "#FFD3D3D3";
					break;
				case Stylings.SubtleTransactional:
					showGridLines = true;
					showAlternateRowColors = true;
					alternatingRowColor = "#FFF5F5F5";
					gridLineColor = "#FFDCDCDC";
					break;
				case Stylings.Accounting:
					showGridLines = false;
					showAlternateRowColors = false;
					defaultColumn.DataFormat = noDecimalFormat;
					break;
				// Paper is Accounting plus a white fill and a thin continuous black bottom border
				// on the column-header default style.
				case Stylings.Paper:
					showGridLines = false;
					showAlternateRowColors = false;
					defaultColumn.DataFormat = noDecimalFormat;
					defaultLabel.FillColorArgb = "#FFFFFFFF";

					//add to bottom border
					defaultLabel.Border.BottomBorder.Merge(new BorderSegment()
															{
																LineStyle		= BorderLineStyle.Continuous,
																LineWeight		= BorderLineWeight.Thin,
																BorderColorArgb	= "#FF000000"
															});
					break;
				default:
					return;
			}

			// The Column-type default is held in a variable named defaultRowFormat;
			// DefaultFormatType.DefaultColumnHeader goes into defaultTotalColumnFormat.
			DefaultFormat   defaultRowFormat			= defaultFormats.FirstOrDefault(f => f.FormatType == DefaultFormatType.Column);
			DefaultFormat   defaultLabelColumn			= defaultFormats.FirstOrDefault(f => f.FormatType == DefaultFormatType.LabelColumn);
			DefaultFormat   defaultTotalColumnFormat	= defaultFormats.FirstOrDefault(f => f.FormatType == DefaultFormatType.DefaultColumnHeader);
			DefaultColumnFormat   defaultColumnFormat	= (DefaultColumnFormat)defaultFormats.FirstOrDefault(f => f.FormatType == DefaultFormatType.ValueColumn);
			DefaultFormat   defaultPlanningInput		= defaultFormats.FirstOrDefault(f => f.FormatType == DefaultFormatType.PlanningInput);

			defaultRowFormat.FormatStyle				= defaultThreeDecimal;
			defaultLabelColumn.FormatStyle				= alignLeft;
			defaultTotalColumnFormat.FormatStyle		= defaultLabel;
			defaultColumnFormat.FormatStyle				= defaultColumn;
			defaultPlanningInput.FormatStyle			= planningInputCell;

			// Accounting and Paper replace the value column's conditional formats with a single
			// negatives-in-red rule; every other look clears them.
			if (styleEnum == Stylings.Accounting || styleEnum == Stylings.Paper )
			{
				ConditionalFormat conditionalFormat = ConditionalFormat.CreateNegativesInRedConditionalFormat(defaultColumnFormat, Enumerable.Empty<Dimension>());
				defaultColumnFormat.ReplaceConditionalFormats(new[] { conditionalFormat });
			}
			else
				defaultColumnFormat.ReplaceConditionalFormats(Enumerable.Empty<ConditionalFormat>());


			// Replaces the whole default list, so any default types other than these five are
			// dropped.
			SetDefaultFormats(new[]
								{
									defaultRowFormat,
									defaultLabelColumn,
									defaultTotalColumnFormat,
									defaultColumnFormat,
									defaultPlanningInput
								});
		}

		/// <summary>
		/// Rebuilds runtime state: fetches the logger again, keeps only formats whose own reset
		/// succeeds, then adds missing defaults. It always returns true, even when formats are
		/// dropped.
		/// </summary>
		public virtual bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
		{
			logger = IocContainer.Instance.Get<ILogger<ReportFormatting>>();

			// Each format works on a clone of the arguments, so validation messages are collected
			// in the copy and logged once below.
			ResetNonPersistablesEventArgs updatedArgs = (ResetNonPersistablesEventArgs)args.Clone();

			List<Format> validFormats = new List<Format>();
			foreach (Format format in formatsInPriorityOrder)
			{
				if (format.ResetNonPersistables(updatedArgs))
					validFormats.Add(format);
				else
				{
					// Newlines in a multi-line caption become " - " so the warning stays on one
					// log line; a null Caption would throw here.
					string caption = format.Caption.Replace(Environment.NewLine, " - ");
					logger.LogWarning($"Format '{caption}' could not be recreated.  It will be removed.");
				}
			}

			updatedArgs.ValidationMessages.ForEach(m => logger.LogWarning(m.Message));

			// The list is refilled in its old order with the failed formats left out, so the
			// remaining priorities keep their relative order.
			formatsInPriorityOrder.Clear();
			formatsInPriorityOrder.AddRange(validFormats);

			// Must run after the formats are rebuilt so that every default type read later by
			// ApplyFormattingToQueryResult and DefaultFormat is present.
			InitializeDefaultFormats();

			return true;
		}

		/// <summary>
		/// Returns a clone of the stored default for a type. Label and value column defaults are
		/// merged with the Column default, and the border is cleared unless deferBorders is false.
		/// Callers may change the result without affecting stored state; a type with no stored
		/// default throws NullReferenceException at the border step.
		/// </summary>
		public DefaultFormat DefaultFormat(DefaultFormatType formatType, bool deferBorders = true)
		{
			DefaultFormat defaultFormat					= (DefaultFormat)defaultFormats.FirstOrDefault(f => f.FormatType == formatType)?.Clone();

			// The casts below require the LabelColumn, ValueColumn and Column defaults to be
			// DefaultColumnFormat instances.
			if (formatType == DefaultFormatType.LabelColumn || formatType == DefaultFormatType.ValueColumn)
			{
				DefaultColumnFormat defaultColumnFormat	= (DefaultColumnFormat)defaultFormat;
				DefaultColumnFormat rowColumnFormat		= (DefaultColumnFormat)defaultFormats.FirstOrDefault(f => f.FormatType == DefaultFormatType.Column);

				// The specific style is the receiver and the generic Column style the argument, so
				// a label or value column falls back to Column settings.
				defaultColumnFormat.FormatStyle			= defaultFormat.FormatStyle.Merge(rowColumnFormat.FormatStyle);

				// Conditional formats receive the same Column fallback so that a matching
				// condition still carries the base column settings.
				foreach (ConditionalFormat conditionalFormat in defaultColumnFormat.ConditionalFormats)
					conditionalFormat.FormatStyle		= conditionalFormat.FormatStyle.Merge(rowColumnFormat.FormatStyle);

				DefaultColumnFormat defaultFormatCast	= (DefaultColumnFormat)defaultFormat;

				// Width is inherited from the Column default only when the specific default leaves
				// it unset; for example, a value column with no width and a Column width of 120
				// gets 120.
				if (!defaultFormatCast.ColumnWidth.HasValue)
					defaultFormatCast.ColumnWidth		= rowColumnFormat.ColumnWidth;
			}

			// Cleared because ApplyFormattingToQueryResult applies the stored default borders per
			// cell with first/last row and column awareness.
			if (deferBorders)
				defaultFormat.FormatStyle.Border		= new Border();

			return defaultFormat;
		}

		/// <summary>
		/// Builds the effective ColumnFormat for one column header. It starts from the stored
		/// placed format for that tuple, or a new one, merges the label or value default into it,
		/// and then merges any rollup level or grand-total column style.
		/// </summary>
		public ColumnFormat ColumnFormat(OlapTuple placementTuple, bool isValueColumn)
		{
			DefaultFormatType defaultType			= isValueColumn ? DefaultFormatType.ValueColumn : DefaultFormatType.LabelColumn;
			DefaultColumnFormat defaultFormat		= (DefaultColumnFormat)DefaultFormat(defaultType);
			// The match uses the == operator between OlapTuple values and takes the first matching
			// entry in priority order.
			ColumnFormat columnFormat				= formatsInPriorityOrder.OfType<ColumnFormat>()
															.FirstOrDefault(f => f.PlacementTuple == placementTuple);

			// A new format gets its own copy of the tuple, and a stored one is cloned, so changes
			// made by callers never reach formatsInPriorityOrder.
			if (columnFormat == null)
			{
				columnFormat						= new ColumnFormat();
				columnFormat.PlacementTuple			= new OlapTuple(placementTuple);
			}
			else
				columnFormat						= (ColumnFormat)columnFormat.Clone();

			columnFormat.Merge(defaultFormat);

			ColumnRollupMember columnRollupMember	= placementTuple.OfType<ColumnRollupMember>().FirstOrDefault();

			if (columnRollupMember != null)
			{
				// A rollup takes its level's column format, but an All related member (a grand
				// total) uses the All member's format instead, even when the level has one.
				ColumnFormat rollupFormat			= (ColumnFormat)columnRollupMember.Level?.Format;

				if (columnRollupMember.RelatedMember is AllMember allMember)
					rollupFormat					= (ColumnFormat)allMember.Format;

				// Only the style of the rollup's DefaultFormat is merged; its other settings, such
				// as width, are not copied.
				if (rollupFormat != null)
					columnFormat.DefaultFormat.FormatStyle = columnFormat.DefaultFormat.FormatStyle.Merge(rollupFormat.DefaultFormat.FormatStyle);
			}

			return columnFormat;
		}

		/// <summary>
		/// Returns a clone of the stored header format for this tuple, or null when none is placed;
		/// defaults are not merged, unlike MergedColumnHeaderFormat.
		/// </summary>
		public ColumnHeaderFormat ColumnHeaderFormat(OlapTuple placementTuple)
		{
			ColumnHeaderFormat columnFormat		= formatsInPriorityOrder.OfType<ColumnHeaderFormat>()
													.FirstOrDefault(f => f.PlacementTuple == placementTuple);

			return (ColumnHeaderFormat)columnFormat?.Clone();
		}

		/// <summary>
		/// Header counterpart of ColumnFormat that merges the column-header default while keeping
		/// its borders.
		/// </summary>
		public ColumnHeaderFormat MergedColumnHeaderFormat(OlapTuple placementTuple)
		{
			DefaultColumnHeaderFormat defaultFormat = (DefaultColumnHeaderFormat)DefaultFormat(DefaultFormatType.DefaultColumnHeader, deferBorders: false);

			ColumnHeaderFormat columnFormat			= formatsInPriorityOrder.OfType<ColumnHeaderFormat>()
														.FirstOrDefault(f => f.PlacementTuple == placementTuple);

			if (columnFormat == null)
			{
				columnFormat						= new ColumnHeaderFormat();
				columnFormat.PlacementTuple			= new OlapTuple(placementTuple);
			}
			else
				columnFormat						= (ColumnHeaderFormat)columnFormat.Clone();

			columnFormat.Merge(defaultFormat);

			return columnFormat;
		}

		/// <summary>
		/// Replaces all defaults in one step, without type checks, so the caller must supply every
		/// type that the lookups in this class dereference.
		/// </summary>
		public void SetDefaultFormats(IEnumerable<DefaultFormat> newDefaultFormats)
		{
			Contract.RequiresNotNull(newDefaultFormats, nameof(newDefaultFormats));

			defaultFormats.Clear();
			defaultFormats.AddRange(newDefaultFormats);
		}

		/// <summary>
		/// Assigns the given style instance to an existing default; when the type has no stored
		/// default the call does nothing.
		/// </summary>
		public void UpdateDefaultFormat(DefaultFormatType type, FormatStyle formatStyle)
		{
			DefaultFormat defaultFormat		= defaultFormats.FirstOrDefault(f => f.FormatType == type);

			if (defaultFormat != null)
				defaultFormat.FormatStyle	= formatStyle;
		}

		/// <summary>
		/// Installs a new list copied from the argument; a null argument throws.
		/// </summary>
		public void ReplaceAllFormats(IEnumerable<Format> formatsInOrder)
		{
			formatsInPriorityOrder.Clear();
			formatsInPriorityOrder			= new List<Format>(formatsInOrder);
		}

		/// <summary>
		/// A missing type makes Remove a no-op, and the replacement is always appended, so a type's
		/// position in the list is not kept.
		/// </summary>
		public void ReplaceDefaultFormat(DefaultFormat defaultFormat)
		{
			DefaultFormat existingDefault	= defaultFormats.FirstOrDefault(df => df.FormatType == defaultFormat.FormatType);

			defaultFormats.Remove(existingDefault);
			defaultFormats.Add(defaultFormat);
		}

		/// <summary>
		/// Upserts a placed format. A match needs the same runtime type and an equal placement
		/// tuple; a new format goes to the end of the priority list. The argument must also be a
		/// Format, or the casts below throw.
		/// </summary>
		public void SavePlacedFormat(IHasPlacementTuple format)
		{
			Contract.RequiresNotNull(format, nameof(format));

			Format existingFormat			= formatsInPriorityOrder.FirstOrDefault(f => f.GetType() == format.GetType() &&
																						(f as IHasPlacementTuple)?.PlacementTuple == format.PlacementTuple);

			if (existingFormat == null)
				formatsInPriorityOrder.Add((Format)format);
			else
			{
				// Inserting before the old entry and then removing it keeps the replacement at the
				// old priority; for example, an entry at index 2 is replaced and still sits at
				// index 2.
				int existingIndex			= formatsInPriorityOrder.IndexOf(existingFormat);

				formatsInPriorityOrder.Insert(existingIndex, (Format)format);
				formatsInPriorityOrder.Remove(existingFormat);
			}
		}
		
		/// <summary>
		/// Fills column formats, row styles and per-cell effective styles on the result in place.
		/// It does nothing for a null result or one with no column headers, and it expects the
		/// LabelColumn, ValueColumn and Column defaults to exist.
		/// </summary>
		public void ApplyFormattingToQueryResult(OlapQueryResult olapQueryResult)
		{
			if (olapQueryResult != null && olapQueryResult.ColumnHeaders.Count > 0)
			{
				using (new StatisticStopwatch("Applying Formatting", olapQueryResult.Statistics))
				{
					// Keyed by header tuple so the cell pass can reuse each column's merged
					// format; headers with equal tuples share the entry written last.
					Dictionary<OlapTuple, ColumnFormat> columnFormats = new Dictionary<OlapTuple, ColumnFormat>();

					for (int i = 0; i < olapQueryResult.ColumnHeaders?.Count; i++)
					{
						ColumnHeader columnHeader = olapQueryResult.ColumnHeaders[i];
						// A column counts as a value column when its header says Value or when the
						// first row holds a DateTime there; for example, a label header over dates
						// gets the right-aligned ValueColumn default.
						bool isDate = false;

						//get data type from first row
						if (olapQueryResult.RawDataGrid?.Count > 0)
							isDate						= olapQueryResult.RawDataGrid[0][i].DataType == VariantType.DateTime;

						ColumnFormat columnFormat		= ColumnFormat(columnHeader.Tuple, columnHeader.CellType == CellType.Value || isDate);

						// The clone's placement tuple is replaced with the header's actual
						// members, which may differ from the stored instance that matched.
						columnFormat.PlacementTuple.Clear();
						columnFormat.PlacementTuple.AddRange(columnHeader.Tuple);

						// ColumnFormats receives one entry per header, in header order.
						olapQueryResult.RawDataGrid.ColumnFormats.Add(columnFormat);
						columnFormats[columnHeader.Tuple] = columnFormat;

					}

					// Built only for parent-child hierarchies; duplicate Depth values make
					// ToDictionary throw ArgumentException.
					Dictionary<int, LevelFormat> formatsByDepth = null;
					ParentChildHierarchy parentChildHierarchy = olapQueryResult.ReportSpec?.ActiveHierarchy as ParentChildHierarchy;
					if (parentChildHierarchy != null)
						formatsByDepth = parentChildHierarchy.DepthFormats.ToDictionary(df => df.Depth);

					// Taken from the list in priority order, which GetCellFormat and
					// GetConditionalRowFormat rely on when merging.
					CellFormat[] cellFormats = formatsInPriorityOrder.OfType<CellFormat>().ToArray();

					ConditionalRowFormat[] conditionalRowFormats = formatsInPriorityOrder.OfType<ConditionalRowFormat>().ToArray();

					// Read once per call, so the claim check is not repeated for each cell.
					FormatStyle planningInputFormat = PlanningInputCellFormatStyle;

					DefaultFormat defaultRowFormat			= defaultFormats.FirstOrDefault(f => f.FormatType == DefaultFormatType.Column);
					DefaultFormat defaultLabelColumn		= defaultFormats.FirstOrDefault(f => f.FormatType == DefaultFormatType.LabelColumn);
					DefaultFormat defaultValueColumn		= defaultFormats.FirstOrDefault(f => f.FormatType == DefaultFormatType.ValueColumn);

					// Per row, the row type is classified first, then a row style is built, and
					// then every cell is styled.
					for (int rowIndex = 0; rowIndex < olapQueryResult.RawDataGrid?.Count; rowIndex++)
					{
						ResultsRow resultsRow = olapQueryResult.RawDataGrid[rowIndex];
						RowRollupMember rollupMember = null;
						HierarchyRuntimeData hierarchyRuntimeData = null;

						// Scans every cell and keeps the first rollup member and the first
						// non-null hierarchy data found anywhere in the row.
						for (int columnIndex = 0; columnIndex < olapQueryResult.RawDataGrid.ColumnCount; columnIndex++)
						{
							DataCell dataCell = resultsRow[columnIndex];

							if (rollupMember == null)
								rollupMember = dataCell.Tuple.OfType<RowRollupMember>().FirstOrDefault();

							if (hierarchyRuntimeData == null)
								hierarchyRuntimeData = dataCell.HierarchyData;
						}

						//I need to figure out what the row is.
						//Data Row
						//Total Row
						bool isHierarchyRow = hierarchyRuntimeData != null && parentChildHierarchy != null;

						// A rollup row takes precedence: hierarchy formatting is applied only when
						// the row has no rollup member.
						bool isRollupRow	= rollupMember != null;

						// Values are passed as delegates so they are evaluated only if trace
						// logging uses them.
						logger.LogTraceOnly("Row: {rowIndex}. Is rollup row: {isRollupRow}.  Is hierarchy row: {isHierarchyRow}.",
							new Func<object>[] { () => rowIndex, () => isRollupRow, () => isHierarchyRow });
						if (isRollupRow)
						{
							ApplySubtotalFormatToRow(resultsRow, rollupMember);
						}
						else if (isHierarchyRow)
						{
							ApplyHierarchyToRow(formatsByDepth, resultsRow, hierarchyRuntimeData, parentChildHierarchy);
						}

						//resultsRow.RowFormat overwrites if it exists.
						resultsRow.AppliedFormatStyle = resultsRow.RowFormat?.GetFormatStyle(resultsRow);

						//conditional row formatting should overwrite row formatting
						FormatStyle conditionalRowFormat = GetConditionalRowFormat(conditionalRowFormats, resultsRow);
						// The conditional style is merged with the existing row style as receiver;
						// when there is no row style it is used as is.
						if (conditionalRowFormat != null)
						{
							if (resultsRow.AppliedFormatStyle == null)
								resultsRow.AppliedFormatStyle = conditionalRowFormat;
							else
								resultsRow.AppliedFormatStyle = resultsRow.AppliedFormatStyle.Merge(conditionalRowFormat);
						}

						bool firstRow = rowIndex == 0;

						// Compared with RowCount while the loop bound uses Count; the two must
						// agree for the last-row border to land on the final row.
						bool lastRow = rowIndex == olapQueryResult.RawDataGrid.RowCount - 1;

						// Per cell, the style is built from the column, the row, the placed cell
						// formats and planning input, and the default borders are then layered on.
						for (int columnIndex = 0; columnIndex < olapQueryResult.RawDataGrid.ColumnCount; columnIndex++)
						{
							ColumnHeader columnHeader = olapQueryResult.ColumnHeaders[columnIndex];
							DataCell dataCell = resultsRow[columnIndex];
							ColumnFormat columnFormat = columnFormats[columnHeader.Tuple];
							FormatStyle rowFormatStyle = resultsRow.AppliedFormatStyle;

							//hide data format for default columns. [MR - 4024]
							if (rowFormatStyle != null && columnHeader.CellType == CellType.Label)
							{
								// Cloned first so that removing the data format on a label cell
								// does not affect the shared row style used by the value cells.
								rowFormatStyle = (FormatStyle)rowFormatStyle.Clone();
								rowFormatStyle.DataFormat = null;
							}

							bool firstColumn = columnIndex == 0;
							bool lastColumn = columnIndex == olapQueryResult.RawDataGrid.ColumnCount - 1;


							//get column border settings
							FormatStyle columnFormatStyle = columnFormat.GetFormatStyle(dataCell);

							//cell formats always overwrite
							dataCell.ConditionalCellFormatStyle = GetCellFormat(cellFormats, dataCell);

							//planning input cells are always the highest priority.
							if (planningInputFormat != null && olapQueryResult.PlanningCells.ContainsKey(dataCell.Tuple))
								dataCell.ConditionalCellFormatStyle = Merge(dataCell.ConditionalCellFormatStyle, planningInputFormat);

							// firstRow, lastRow, firstColumn and lastColumn are the edges of the
							// whole grid.
							EffectiveFormatStyle effectiveFormatStyle =
								new EffectiveFormatStyle(columnFormatStyle, rowFormatStyle, dataCell.ConditionalCellFormatStyle,
															firstRow, lastRow, firstColumn, lastColumn);

							// An explicit column width overrides any width the combined style
							// produced.
							if (columnFormat.ColumnWidth.HasValue)
								effectiveFormatStyle.ColumnWidth = columnFormat.ColumnWidth.Value;

							// Label columns are bordered as contiguous blocks: a column counts as
							// a block edge when its neighbour is not a label. Short-circuiting on
							// firstColumn and lastColumn keeps the neighbour index in range.
							// Example: for headers Label, Label, Value, column 1 is the last
							// column of its block.
							if (defaultLabelColumn.FormatStyle.Border.HasBorder &&
								columnHeader.CellType == CellType.Label)
							{
								effectiveFormatStyle.ApplyDefaultLabelBorder(
									defaultLabelColumn.FormatStyle.Border,
									firstRow,
									lastRow,
									firstColumn || olapQueryResult.ColumnHeaders[columnIndex - 1].CellType != CellType.Label,
									lastColumn || olapQueryResult.ColumnHeaders[columnIndex + 1].CellType != CellType.Label);
							}

							// Same block logic for runs of value columns, using the ValueColumn
							// default's border.
							if (defaultValueColumn.FormatStyle.Border.HasBorder && columnHeader.CellType == CellType.Value)
							{
								effectiveFormatStyle.ApplyDefaultLabelBorder(
									defaultValueColumn.FormatStyle.Border,
									firstRow,
									lastRow,
									firstColumn || olapQueryResult.ColumnHeaders[columnIndex - 1].CellType != CellType.Value,
									lastColumn || olapQueryResult.ColumnHeaders[columnIndex + 1].CellType != CellType.Value);
							}

							// The Column default's border frames the whole grid, so only the grid
							// edges count here.
							if (defaultRowFormat.FormatStyle.Border.HasBorder)
							{
								effectiveFormatStyle.ApplyDefaultLabelBorder(
									defaultRowFormat.FormatStyle.Border,
									firstRow,
									lastRow,
									firstColumn,
									lastColumn);
							}

							dataCell.CellFormats = effectiveFormatStyle;

							// Boolean data formats change the stored cell value itself, not only
							// its display style.
							if (effectiveFormatStyle.CombinedFormatStyle.DataFormat is BooleanDataFormat booleanDataFormat)
							{
								dataCell.Value = booleanDataFormat.Convert(dataCell.Value);
							}

							// The cell value is blanked when the row's data format includes a
							// percentage and either the column style or the cell style also
							// includes one; the flag RemovePercentageOnPercentageValues turns this
							// off.
							if (removePercentageOnPercentageValues && (
								columnFormatStyle?.DataFormat?.IncludesPercentage == true ||
								dataCell.ConditionalCellFormatStyle?.DataFormat?.IncludesPercentage == true) &&
								(rowFormatStyle?.DataFormat?.IncludesPercentage == true))
							{
								dataCell.Value = new Variant(string.Empty);
							}
							// Hyperlink behaviour comes only from the column format, never from
							// row or cell styles.
							dataCell.UseHyperlink = columnFormat.HyperlinkColumn;
						}
					}
				}
			}
		}

		/// <summary>
		/// Only placed formats receive the variables; defaults are not updated.
		/// </summary>
		public void UpdateVariables(IEnumerable<IVariableMember> variables)
		{
			foreach (Format format in formatsInPriorityOrder)
				format.UpdateVariables(variables);
		}

		/// <summary>
		/// Unlike UpdateVariables, this reaches both the placed formats and the defaults.
		/// </summary>
		public void UpdateQuasaRiaCreatedDimensions<T>(IEnumerable<T> dimensions) where T : IQuasaRiaCreatedDimension
		{
			formatsInPriorityOrder.ForEach(f => f.UpdateQuasaRiaCreatedDimensions(dimensions));
			defaultFormats.ForEach(f => f.UpdateQuasaRiaCreatedDimensions(dimensions));
		}

		#region Non-Publics

		/// <summary>
		/// Chooses a row format for a parent-child hierarchy row. Rows with leaves use their depth
		/// format, leaf rows use the leaf format, label nodes use the default label format, and
		/// node-specific styling is merged at the end. Callers pass a non-null formatsByDepth,
		/// which exists whenever parentChildHierarchy is set.
		/// </summary>
		private void ApplyHierarchyToRow(Dictionary<int, LevelFormat> formatsByDepth, ResultsRow row, HierarchyRuntimeData hierarchyData,
											ParentChildHierarchy parentChildHierarchy)
		{

			SingleFormatStyleRowFormat totalFormat = null;

			if (hierarchyData.HasLeaves)
			{
				// A depth with no entry leaves totalFormat null; it is not an error.
				if (formatsByDepth.TryGetValue(hierarchyData.Depth, out LevelFormat levelFormat))
				{
					totalFormat = (SingleFormatStyleRowFormat)levelFormat.Clone();
					logger.LogTraceOnly("Has depth {hierarchyDataDepth} format: {hasDepthFormat}.",
						new Func<object>[] { () => hierarchyData.Depth, () => totalFormat != null });
				}
			}
			else
			{
				//add any leaf format
				totalFormat = (SingleFormatStyleRowFormat)parentChildHierarchy.LeafFormat?.Clone();
				logger.LogTraceOnly("Has leaf format: {hasLeafFormat}.",
					new Func<object>[] { () => totalFormat != null });
			}

			// The hierarchy data must be ParentChildHierarchyRuntimeData, or this cast throws
			// InvalidCastException.
			ParentChildHierarchyRuntimeData parentChildHierarchyRuntimeData = (ParentChildHierarchyRuntimeData)hierarchyData;
			// For label nodes this replaces whatever the depth or leaf step chose, even with null.
			if (parentChildHierarchyRuntimeData.Node.NodeType == HierarchyNodeType.Label)
			{
				//use the default label format
				totalFormat = (SingleFormatStyleRowFormat)parentChildHierarchy.DefaultLabelFormat?.Clone();
				logger.LogTraceOnly("Has Default label format: {hasDefaultFormat}.",
					new Func<object>[] { () => totalFormat != null });
			}

			//insert node specific styling into the format first, this way everything else will overwrite.
			ParentChildHierarchyNodeFormat hierarchyNodeFormat = parentChildHierarchyRuntimeData.Node.Format;
			// The node format is the receiver of Merge, so the chosen depth, leaf or label format
			// is layered onto it.
			if (hierarchyNodeFormat != null)
			{
				logger.LogTraceOnly("Has hierarchy node format: {hasHierarchyNodeFormat}.",
					new Func<object>[] { () => hierarchyNodeFormat != null });

				// Without another format, the node's format instance is assigned to the row
				// uncloned.
				if (totalFormat == null)
					totalFormat = hierarchyNodeFormat;
				else
					totalFormat = hierarchyNodeFormat.Merge(totalFormat);
			}

			// Always overwrites the row's format, setting it to null when nothing applied.
			row.RowFormat = totalFormat;
		}

		/// <summary>
		/// Picks the rollup row format, using the level format for custom-hierarchy subtotals and
		/// the All member's format for grand totals. It falls back to a new SubtotalRowFormat or
		/// GrandTotalRowFormat, so the result is never null.
		/// </summary>
		private void ApplySubtotalFormatToRow(ResultsRow row, RowRollupMember rollupMember)
		{
			SingleFormatStyleRowFormat totalFormat = null;

			if (!(rollupMember.RelatedMember is AllMember allMember))
			{
				//Custom Hierarchy
				totalFormat = (SingleFormatStyleRowFormat)rollupMember.Level?.Format ?? new SubtotalRowFormat();
				logger.LogTraceOnly("Has subtotal format: {HasSubtotalFormat}.",
					new Func<object>[] { () => totalFormat != null });
			}
			else
			{
				//grand total
				totalFormat = (SingleFormatStyleRowFormat)allMember.Format ?? new GrandTotalRowFormat();
				logger.LogTraceOnly("Has grand total format: {HasGrandTotalFormat}.",
					new Func<object>[] { () => totalFormat != null });
			}

			// Cloned so later changes to a row's format do not alter the level's or All member's
			// shared format.
			row.RowFormat = (SingleFormatStyleRowFormat)totalFormat.Clone();
		}

		/// <summary>
		/// Adds a default for each required type that is missing, then strips obsolete row-total
		/// types. Defaults that already exist keep their stored styles.
		/// </summary>
		private void InitializeDefaultFormats()
		{
			DefaultFormatType[] obsoleteDefaultRowFormatTypes = {
																	DefaultFormatType.GrandTotal,
																	DefaultFormatType.GrandTotalColumn,
																	DefaultFormatType.Subtotal,
																	DefaultFormatType.SubtotalColumn
																};


			// The Column default gets a plain style, while the label, header and planning defaults
			// set their alignment, and the planning default also sets its fill color.
			InitializeDefaultFormat(DefaultFormatType.Column, new DefaultColumnFormat {FormatType = DefaultFormatType.Column});

			DefaultColumnFormat labelColumnFormat = new DefaultColumnFormat { FormatType = DefaultFormatType.LabelColumn };
			labelColumnFormat.FormatStyle.HorizontalAlignment = HorizontalAlignment.Left;
			InitializeDefaultFormat(DefaultFormatType.LabelColumn, labelColumnFormat);

			DefaultColumnFormat valueColumnFormat = new DefaultColumnFormat { FormatType = DefaultFormatType.ValueColumn };
			valueColumnFormat.FormatStyle.HorizontalAlignment = HorizontalAlignment.Right;
			InitializeDefaultFormat(DefaultFormatType.ValueColumn, valueColumnFormat);

			DefaultColumnHeaderFormat defaultColumnHeaderFormat = new DefaultColumnHeaderFormat { FormatType = DefaultFormatType.DefaultColumnHeader };
			defaultColumnHeaderFormat.FormatStyle.HorizontalAlignment = HorizontalAlignment.Left;
			InitializeDefaultFormat(DefaultFormatType.DefaultColumnHeader, defaultColumnHeaderFormat);
			
			DefaultCellFormat defaultPlanningInputFormat = new DefaultCellFormat { FormatType = DefaultFormatType.PlanningInput };
			defaultPlanningInputFormat.FormatStyle.HorizontalAlignment = HorizontalAlignment.Right;
			defaultPlanningInputFormat.FormatStyle.FillColorArgb = PlanningInputCellsDefaultFillColor;
			InitializeDefaultFormat(DefaultFormatType.PlanningInput, defaultPlanningInputFormat);

			// ToList takes a snapshot first, because removing items while enumerating the Where
			// query over the same list would throw.
			foreach (DefaultFormat obsoleteDefaultFormat in defaultFormats.Where(f => obsoleteDefaultRowFormatTypes.Contains(f.FormatType)).ToList())
				defaultFormats.Remove(obsoleteDefaultFormat);
		}

		private void InitializeDefaultFormat(DefaultFormatType formatType, DefaultFormat defaultFormat)
		{
			// Only adds when absent, so a default loaded from JSON is never overwritten.
			if (!defaultFormats.Any(f => f.FormatType == formatType))
				defaultFormats.Add(defaultFormat);
		}

		/// <summary>
		/// Asks every placed cell format for a style for this cell and folds the non-null ones in
		/// priority order; it returns null when none apply.
		/// </summary>
		private FormatStyle GetCellFormat(CellFormat[] cellFormats, DataCell cell)
		{
			FormatStyle result = null;
			// The first non-null style is used as is, not cloned, and each later one is merged
			// into the running result.
			for (int iCellFormat = 0; iCellFormat < cellFormats.Length; iCellFormat++)
			{
				FormatStyle fs = cellFormats[iCellFormat].GetFormatStyle(cell);
				result = Merge(result, fs);
			}

			return result;
		}

		/// <summary>
		/// Row counterpart of GetCellFormat over the conditional row formats, also returning null
		/// when none match.
		/// </summary>
		private FormatStyle GetConditionalRowFormat(ConditionalRowFormat[] conditionalRowFormats, ResultsRow row)
		{
			FormatStyle result = null;
			for (int iFormat = 0; iFormat < conditionalRowFormats.Length; iFormat++)
			{
				FormatStyle fs = conditionalRowFormats[iFormat].GetFormatStyle(row);
				result = Merge(result, fs);
			}

			return result;
		}

		/// <summary>
		/// Null-aware merge: a null argument leaves result unchanged, a null result takes the
		/// argument itself, and otherwise result.Merge(formatStyle) supplies the value.
		/// </summary>
		private FormatStyle Merge(FormatStyle result, FormatStyle formatStyle)
		{
			if (formatStyle != null)
			{
				if (result == null)
					result = formatStyle;
				else
					result = result.Merge(formatStyle);
			}
			return result;
		}

		#endregion
	}
}
