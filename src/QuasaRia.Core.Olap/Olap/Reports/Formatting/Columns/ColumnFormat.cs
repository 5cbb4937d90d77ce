/*
 * Holds the styling for one column placement in a report grid: a placement tuple naming the
 * column, a default rule whose style is the fallback, an ordered list of conditional rules, an
 * optional positive width and a hyperlink flag, saved as JSON through opt-in fields.
 * GetFormatStyle(DataCell) walks the rules in order and merges the first hit's style over the
 * default style. Merge folds a DefaultColumnFormat into this column, and Clone replaces the
 * placement, default rule and rule list with new objects. ResetNonPersistables, UpdateVariables
 * and UpdateQuasaRiaCreatedDimensions each pass the call on to the placement, the default rule and
 * every rule.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members.Data.Values;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.Formatting.Conditionals;
using QuasaRia.Core.Olap.Reports.Formatting.Defaults;
using QuasaRia.Core.Olap.Reports.Results.Grid;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.Core.Serialization.Reports;
using QuasaRia.Core.Utilities;

namespace QuasaRia.Core.Olap.Reports.Formatting.Columns
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    [DebuggerDisplay("{PlacementTuple.ElementUniqueNames}")]
    public class ColumnFormat : Format, IHasConditionalFormats, IHasColumnWidth, IHasPlacementTuple
    {
        /// <summary>
        /// Starts as an empty tuple, and the setter rejects null, because Caption and
        /// AllowedSelectionModes read it without a null check.
        /// </summary>
        [JsonProperty]
        protected OlapTuple placementTuple = new OlapTuple();
        public OlapTuple PlacementTuple
        {
            get
            {
                return this.placementTuple;
            }

            set
            {
                Contract.RequiresNotNull(value, nameof(value));
                this.placementTuple = value;
            }
        }

        public override string Caption => this.PlacementTuple.ToString();

        /// <summary>
        /// Its FormatStyle is both the style returned when no rule hits and the base that fills
        /// gaps in a hit rule's style; the setter rejects null.
        /// </summary>
        [JsonProperty]
        protected ConditionalFormat defaultFormat = new ConditionalFormat();
        public ConditionalFormat DefaultFormat
        {
            get { return this.defaultFormat; }
            set
            {
                Contract.RequiresNotNull(value, nameof(value));
                this.defaultFormat = value;
            }
        }

        /// <summary>
        /// List order is rule priority. The list is exposed only as IEnumerable, so it changes only
        /// through ReplaceConditionalFormats, SetConditionalFormats and Merge.
        /// </summary>
        [JsonProperty]
        protected List<ConditionalFormat> conditionalFormats = new List<ConditionalFormat>();
        public IEnumerable<ConditionalFormat> ConditionalFormats
        {
            get { return this.conditionalFormats; }
        }

        /// <summary>
        /// A placement containing a dimension only allows single-dimension member rules; otherwise
        /// value and multi-member modes are offered, Values first.
        /// </summary>
        public IEnumerable<ConditionalFormatSelectionMode> AllowedSelectionModes
        {
            get
            {
                var allowedSelectionModes = new List<ConditionalFormatSelectionMode>();
                // Any Dimension element in the placement switches the mode, not just a tuple made
                // only of dimensions. For example, one Dimension gives only
                // SingleDimensionMembers, while a tuple of members alone gives the other three
                // modes.
                if (this.placementTuple.OfType<Dimension>().Any())
                {
                    allowedSelectionModes.Add(ConditionalFormatSelectionMode.SingleDimensionMembers);
                }
                else
                {
                    allowedSelectionModes.Add(ConditionalFormatSelectionMode.Values);
                    allowedSelectionModes.Add(ConditionalFormatSelectionMode.MultipleDimensionMembers);
                    allowedSelectionModes.Add(ConditionalFormatSelectionMode.MultipleDimensionMembersAndValues);
                }

                return allowedSelectionModes;
            }
        }

        /// <summary>
        /// Null means no width is set, and Merge relies on that to take the default column's width.
        /// </summary>
        [JsonProperty]
        protected int? columnWidth;
        public int? ColumnWidth
        {
            get { return this.columnWidth; }
            set
            {
                // Null clears the width without a check; 0 or any negative value throws
                // ArgumentException.
                if (value.HasValue)
                {
                    Contract.Requires<ArgumentException>(value.Value > 0,
                        $"ColumnWidth must be a positive number.  Attempted value: {value.Value}.");
                }

                this.columnWidth = value;
            }
        }
        
        [JsonProperty]
        protected bool hyperlinkColumn = false;
        public bool HyperlinkColumn
        {
            get { return this.hyperlinkColumn; }
            set { this.hyperlinkColumn = value; }
        }

        /// <summary>
        /// True only when at least one rule exists and every rule is a plain value test.
        /// </summary>
        public bool CanUseExcelConditionalFormatting
        {
            get
            {
                // The Any check comes first because All over an empty list returns true, which
                // would wrongly allow Excel formatting for a column with no rules.
                if (this.conditionalFormats.Any())
                {
                    return this.conditionalFormats.All(f =>
                        f.SelectionMode == ConditionalFormatSelectionMode.Values);
                }
                else
                {
                    return false;
                }
            }
        }

        public bool HasConditionalFormats
        {
            get { return this.conditionalFormats.Any(); }
        }

        /// <summary>
        /// The new rule starts in the first allowed mode.
        /// </summary>
        public ConditionalFormat CreateConditionalFormat(IEnumerable<Dimension> dimensions)
        {
            Contract.RequiresNotNull(dimensions, nameof(dimensions));
            // The list is rebuilt on each read of AllowedSelectionModes. The same modes seed the
            // rule's selections, and First picks Values when the placement holds no Dimension.
            return new ConditionalFormat(this.AllowedSelectionModes, dimensions)
            {
                SelectionMode = this.AllowedSelectionModes.First()
            };
        }

        /// <summary>
        /// The given rules are added by reference, not cloned, and keep the order given, which
        /// becomes their hit priority.
        /// </summary>
        public void ReplaceConditionalFormats(IEnumerable<ConditionalFormat> conditionalFormats)
        {
            Contract.RequiresNotNull(conditionalFormats, nameof(conditionalFormats));
            this.conditionalFormats.Clear();
            this.conditionalFormats.AddRange(conditionalFormats);
        }

        public ColumnFormat()
        {
        }

        public override object Clone()
        {
            // Starts from the base copy, then gives the clone its own placement tuple, default
            // rule and rule objects, so edits to the clone do not change this format.
            var clone = (ColumnFormat) base.Clone();

            clone.placementTuple = new OlapTuple(this.placementTuple);
            clone.DefaultFormat = (ConditionalFormat) this.DefaultFormat.Clone();
            clone.conditionalFormats = new List<ConditionalFormat>(
                this.ConditionalFormats.Select(f => (ConditionalFormat) f.Clone()));
            return clone;
        }

        public override bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            // Each reset runs before the && so all rules are visited even after a failure.
            var returnValue = this.DefaultFormat.ResetNonPersistables(args);
            this.conditionalFormats.ForEach(c => returnValue = c.ResetNonPersistables(args) && returnValue);
            // Doubled braces make the interpolated string keep literal {0} and {1} placeholders.
            var formatExemption = $"Unable to load column format {{0}} due to missing element {{1}}.  " +
                                  $"The format will be removed.";
            // The placement tuple is reset last; when an element is missing the message reports
            // that the format will be removed.
            returnValue = this.placementTuple.ResetNonPersistables(
                              (OlapResetNonPersistablesEventArgs) args, true, formatExemption)
                          && returnValue;
            // True only when the default rule, every conditional rule and the placement tuple all
            // restored.
            return returnValue;
        }

        /// <summary>
        /// Only the DataCell overload can style a column; the row-based call always throws.
        /// </summary>
        public override FormatStyle GetFormatStyle(ResultsRow row)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// First matching rule wins, so rule order is priority; its style is filled in from the
        /// default style, and with no match the default style is returned as is.
        /// </summary>
        public FormatStyle GetFormatStyle(DataCell cell)
        {
            
            FormatStyle getStyle = null;

            for (int i = 0; getStyle == null && i < this.conditionalFormats.Count; ++i)
            {
                var conditionalFormat = this.conditionalFormats[i]; 
                if (conditionalFormat.Hit(cell))
                {
                    getStyle = conditionalFormat.FormatStyle;
                }
            }

            if (getStyle == null)
            {
                getStyle = this.DefaultFormat.FormatStyle;
            }
            else
            {
                getStyle = getStyle.Merge(this.DefaultFormat.FormatStyle);
            }

            return getStyle;
        }

        /// <summary>
        /// Same effect as ReplaceConditionalFormats: the list is cleared, then the given rules are
        /// added in order.
        /// </summary>
        public void SetConditionalFormats(IEnumerable<ConditionalFormat> newCondtionalFormats)
        {
            Contract.RequiresNotNull(newCondtionalFormats, nameof(newCondtionalFormats));
            this.conditionalFormats.Clear();
            this.conditionalFormats.AddRange(newCondtionalFormats);
        }

        /// <summary>
        /// Rules are merged with this column's default before the default column's rules are
        /// appended, so appended rules are not merged here and rank after existing ones.
        /// </summary>
        public void Merge(DefaultColumnFormat defaultColumnFormat)
        {
            // Fills gaps in this column's default style from the default column's style, keeping
            // values already set here.
            this.DefaultFormat.FormatStyle =
                this.DefaultFormat.FormatStyle.Merge(defaultColumnFormat.FormatStyle);

            foreach (var conditionalFormat in this.conditionalFormats)
            {
                // Each existing rule is completed from the default style after that style was
                // merged, so a rule also inherits values that came from the default column.
                conditionalFormat.FormatStyle =
                    conditionalFormat.FormatStyle.Merge(this.DefaultFormat.FormatStyle);
            }

            // The default's rule objects are added by reference, not cloned.
            this.conditionalFormats.AddRange(defaultColumnFormat.ConditionalFormats);

            // A width set on this column is kept; otherwise the default width, possibly null, is
            // taken.
            if (this.columnWidth == null)
            {
                this.ColumnWidth = defaultColumnFormat.ColumnWidth;
            }
        }

        /// <summary>
        /// Only the placement tuple and the rules take variables. Each rule passes them on only to
        /// its member selection.
        /// </summary>
        public override void UpdateVariables(IEnumerable<IVariableMember> variables)
        {
            this.placementTuple.UpdateVariableValues(variables);
            this.defaultFormat.UpdateVariables(variables);
            foreach (var conditionalFormat in this.conditionalFormats)
            {
                conditionalFormat.UpdateVariables(variables);
            }
        }

        /// <summary>
        /// Base, placement, default rule and each rule are updated in turn.
        /// </summary>
        public override void UpdateQuasaRiaCreatedDimensions<T>(IEnumerable<T> dimensions)
        {
            base.UpdateQuasaRiaCreatedDimensions(dimensions);
            this.placementTuple.UpdateQuasaRiaCreatedDimensions(dimensions);
            this.defaultFormat.UpdateQuasaRiaCreatedDimensions(dimensions);
            this.conditionalFormats.ForEach(f => f.UpdateQuasaRiaCreatedDimensions(dimensions));
        }
    }
}
