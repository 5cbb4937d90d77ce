/*
 * Holds one conditional formatting rule made of a selection mode, an optional member selection, an
 * optional value selection, and the FormatStyle to apply when a cell matches. The constructor
 * picks default selections from the modes a caller allows. Hit decides for each DataCell whether
 * the rule applies, combining MembersHit and ValueHits according to the mode. ValueHits rounds the
 * cell value to the precision implied by the rule's own numeric data format before testing it.
 * Clone deep-copies the style and both selections, while variable and dimension updates reach only
 * the member selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Data.Values;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats.Numerics;
using QuasaRia.Core.Olap.Reports.Formatting.Defaults;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Olap.Selections.ValueSelections;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.Core.Serialization.Reports;
using QuasaRia.Core.Utilities;

namespace QuasaRia.Core.Olap.Reports.Formatting.Conditionals
{
    /// <summary>
    /// Represents apply custom format for a given member or value selection.
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class ConditionalFormat : ICloneable
    {
        /// <summary>
        /// Included in JSON even when it equals the default Values, so a stored rule carries its
        /// mode in that case too.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        private ConditionalFormatSelectionMode selectionMode =
            ConditionalFormatSelectionMode.Values;
        public ConditionalFormatSelectionMode SelectionMode
        {
            get { return this.selectionMode; }
            set { this.selectionMode = value; }
        }

        [JsonProperty]
        private string description;
        public string Description
        {
            get
            {
                // In Values mode a blank description falls back to the value selection's own
                // description, or to null when there is none; other modes return the stored text
                // as is.
                if (this.SelectionMode == ConditionalFormatSelectionMode.Values &&
                    String.IsNullOrWhiteSpace(this.description))
                {
                    return this.valueSelection?.Description;
                }
                else
                {
                    return this.description;
                }
            }
            set { this.description = value; }
        }

        [JsonProperty]
        private ISelection memberSelection;
        public ISelection MemberSelection
        {
            get { return this.memberSelection; }
            set { this.memberSelection = value; }
        }

        [JsonProperty]
        private ValueSelection valueSelection;
        public ValueSelection ValueSelection
        {
            get { return this.valueSelection; }
            set { this.valueSelection = value; }
        }

        [JsonProperty]
        public FormatStyle FormatStyle { get; set; } = new FormatStyle();

        /// <summary>
        /// Order matters: when SingleDimensionMembers and a multiple-dimension mode are both
        /// allowed, the later branch replaces the single-dimension selection with a
        /// CompoundSelection. dimensions must be non-empty when SingleDimensionMembers is allowed,
        /// because First throws on an empty sequence.
        /// </summary>
        public ConditionalFormat(IEnumerable<ConditionalFormatSelectionMode> allowedSelectionModes,
            IEnumerable<Dimension> dimensions)
        {
            if (allowedSelectionModes.Contains(ConditionalFormatSelectionMode.Values) ||
                allowedSelectionModes.Contains(ConditionalFormatSelectionMode.MultipleDimensionMembersAndValues))
            {
                // Either mode that tests values starts with a LessThanValueSelection.
                this.valueSelection = new LessThanValueSelection();
            }
            if (allowedSelectionModes.Contains(ConditionalFormatSelectionMode.SingleDimensionMembers))
            {
                this.memberSelection = new SingleDimensionSelection(dimensions.First());
            }

            if (allowedSelectionModes.Contains(ConditionalFormatSelectionMode.MultipleDimensionMembers) ||
                allowedSelectionModes.Contains(ConditionalFormatSelectionMode.MultipleDimensionMembersAndValues))
            {
                this.memberSelection = new CompoundSelection();
            }
        }

        public ConditionalFormat()
        {
        }

        /// <summary>
        /// MemberwiseClone copies the fields, then the style and both selections are cloned so the
        /// copy can be edited without changing this rule; a non-null memberSelection must implement
        /// ICloneable or the cast throws.
        /// </summary>
        public object Clone()
        {
            var clone = (ConditionalFormat) this.MemberwiseClone();
            clone.FormatStyle = (FormatStyle) this.FormatStyle?.Clone();
            clone.memberSelection = (ISelection) ((ICloneable) this.memberSelection)?.Clone();
            clone.valueSelection = (ValueSelection) this.valueSelection?.Clone();
            return clone;
        }

        /// <summary>
        /// The FormatStyle reset result is ignored and the value selection is not reset; the return
        /// value is the member selection's result, or true when there is none.
        /// </summary>
        public virtual bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            var returnValue = true;
            this.FormatStyle?.ResetNonPersistables(args);
            if (this.memberSelection != null)
            {
                returnValue = this.memberSelection.ResetNonPersistables(args) && returnValue;
            }

            return returnValue;
        }

        public void UpdateVariables(IEnumerable<IVariableMember> variables)
        {
            if (this.memberSelection != null)
            {
                this.memberSelection.UpdateVariableValues(variables);
            }
        }

        /// <summary>
        /// Modes are tried in order. In MultipleDimensionMembersAndValues only value cells can hit,
        /// and every selection that is present must match. Member-only modes apply to any cell
        /// type, Values mode applies only to value cells, and WhitespaceMember hits when the tuple
        /// holds any WhitespaceMember.
        /// </summary>
        public bool Hit(DataCell cell)
        {
            var hits = false;
            var hasMemberSelection = this.memberSelection != null;
            var hasValueSelection = this.valueSelection != null;

            if (cell.CellType == CellType.Value &&
                this.selectionMode == ConditionalFormatSelectionMode.MultipleDimensionMembersAndValues)
            {
                // Starts true only if at least one selection exists, then is ANDed with each
                // present test; for example, a member match of true and a value match of false
                // gives false.
                hits = hasMemberSelection || hasValueSelection;
                if (hasMemberSelection)
                {
                    hits = this.MembersHit(cell) && hits;
                }

                if (hasValueSelection)
                {
                    hits = this.ValueHits(cell) && hits;
                }
            }
            else if (hasMemberSelection &&
                     (this.selectionMode == ConditionalFormatSelectionMode.SingleDimensionMembers ||
                      this.selectionMode == ConditionalFormatSelectionMode.MultipleDimensionMembers))
            {
                hits = this.MembersHit(cell);
            }
            else if (cell.CellType == CellType.Value && hasValueSelection &&
                     this.selectionMode == ConditionalFormatSelectionMode.Values)
            {
                hits = this.ValueHits(cell);
            }
            else if (this.selectionMode == ConditionalFormatSelectionMode.WhitespaceMember)
            {
                hits = cell.Tuple.OfType<WhitespaceMember>().Any();
            }

            return hits;
        }

        public void UpdateQuasaRiaCreatedDimensions<T>(IEnumerable<T> dimensions)
            where T : IQuasaRiaCreatedDimension
        {
            this.memberSelection?.UpdateQuasaRiaCreatedDimensions<T>(dimensions);
        }

        /// <summary>
        /// An empty cell value is tested as zero.
        /// </summary>
        private bool ValueHits(DataCell cell)
        {
            var value = 0.0m;
            if (cell.Value.HasValue)
            {
                value = cell.Value.GetValueAsDecimal();
            }

            // Precision defaults to two places. A numeric format supplies its DecimalPlaces, plus
            // two when it shows a percentage: one decimal place as a percent rounds to three
            // places, so 0.12345 becomes 0.123.
            var precision = 2;
            if (this.FormatStyle.DataFormat is NumericDataFormat numericFormat)
            {
                precision = numericFormat.DecimalPlaces;
                if (numericFormat.IncludesPercentage)
                {
                    precision = precision + 2;
                }
            }

            // Math.Round on decimal uses banker's rounding by default, so 0.125 at two places
            // becomes 0.12, not 0.13.
            value = Math.Round(value, precision);

            return this.valueSelection.Contains(value);
        }

        private bool MembersHit(DataCell cell)
        {
            // Only the Member items of the tuple are compared, and a tuple with none never hits;
            // matching uses the Both variable comparison and treats missing dimensions as
            // Mandatory.
            var cellMembersTuple = new TypedOlapTuple<Member>(cell.Tuple.OfType<Member>());
            return cellMembersTuple.Any() &&
                   this.memberSelection.ContainsMembers(cellMembersTuple, RelatedMemberVariableComparison.Both,
                       MissingDimensionHandling.Mandatory);
        }

        /// <summary>
        /// Builds the rule through the owner's CreateConditionalFormat, then replaces its value
        /// selection with a new LessThanValueSelection and sets a fixed font colour. It also sets
        /// an explicit description, so the Values-mode description fallback does not apply.
        /// </summary>
        public static ConditionalFormat CreateNegativesInRedConditionalFormat(IHasConditionalFormats format,
            IEnumerable<Dimension> dimensionsForLabelSelection)
        {
            var sel = new LessThanValueSelection();
            var cond = format.CreateConditionalFormat(dimensionsForLabelSelection);
            cond.Description = "Red Negative Values";
            cond.ValueSelection = sel;
            cond.FormatStyle.Font.FontColorArgb = "#FFB22222";
            return cond;
        }
    }
}
