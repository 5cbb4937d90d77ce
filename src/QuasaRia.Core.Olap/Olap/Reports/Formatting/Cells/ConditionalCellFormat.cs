/*
 * A cell format whose style comes from an ordered list of conditional formats. For each data cell,
 * the first format that hits and has a style wins. The list is replaced as a whole, deep-copied on
 * clone, and each entry is reset and given variable updates in turn. AllowedSelectionModes both
 * limits new formats and supplies their default selection mode.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Reports.Formatting.Conditionals;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.Core.Serialization.Reports;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.Core.Olap.Reports.Formatting.Cells
{
    /// <inheritdoc />
    [JsonObject(MemberSerialization.OptIn)]
    public class ConditionalCellFormat : CellFormat, IHasConditionalFormats
    {
        /// <inheritdoc />
        public override string Caption { get { return Description; } }

        /// <inheritdoc />
        public IEnumerable<ConditionalFormat> ConditionalFormats { get { return conditionalFormats; } }

        [JsonProperty]
        private string description;
        /// <summary>
        /// Caption returns this value, so a null description gives a null caption.
        /// </summary>
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        [JsonProperty]
        private List<ConditionalFormat> conditionalFormats = new List<ConditionalFormat>();

        /// <inheritdoc />
        public IEnumerable<ConditionalFormatSelectionMode> AllowedSelectionModes
        {
            get
            {
                // A new array is built on each access; its first entry, Values, is the default
                // mode for formats created by CreateConditionalFormat.
                return new[]
                       {
                           ConditionalFormatSelectionMode.Values,
                           ConditionalFormatSelectionMode.MultipleDimensionMembers,
                           ConditionalFormatSelectionMode.MultipleDimensionMembersAndValues,
                       };
            }
        }

        /// <inheritdoc />
        public ConditionalFormat CreateConditionalFormat(IEnumerable<Dimension> dimensions)
        {
            Contract.RequiresNotNull(dimensions, "dimensions");

            ConditionalFormat result = new ConditionalFormat(AllowedSelectionModes, dimensions);
            // The mode is set explicitly to the first allowed mode, Values, rather than left to
            // the ConditionalFormat constructor.
            result.SelectionMode = AllowedSelectionModes.First();
            return result;
        }

        /// <inheritdoc />
        public void ReplaceConditionalFormats(IEnumerable<ConditionalFormat> conditionalFormats)
        {
            Contract.RequiresNotNull(conditionalFormats, "conditionalFormats");

            // The list is emptied before the new sequence is added. The given order is kept, and
            // it decides priority in GetFormatStyle.
            this.conditionalFormats.Clear();
            this.conditionalFormats.AddRange(conditionalFormats);
        }

        /// <inheritdoc />
        public override object Clone()
        {
            ConditionalCellFormat result = (ConditionalCellFormat)base.Clone();
            // Each conditional format is cloned, so editing the copy's formats leaves this
            // instance's formats untouched.
            result.conditionalFormats = new List<ConditionalFormat>(ConditionalFormats.Select((f) => (ConditionalFormat)f.Clone()));
            return result;
        }

        public override bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            bool result = true;
            // Each format is reset even after one returns false, because the call sits on the left
            // of &&. The base reset is not called here.
            conditionalFormats.ForEach((c) => result = c.ResetNonPersistables(args) && result);
            return result;
        }

        /// <inheritdoc />
        public override FormatStyle GetFormatStyle(DataCell cell)
        {
            FormatStyle result = null;

            // The loop stops at the first hit with a non-null FormatStyle. For example, with
            // formats [A, B, C] where A misses and B hits, B's style is returned and C is never
            // tested. If B hits but has a null style, testing continues with C. Null is returned
            // when nothing matches or the list is empty.
            for (int i = 0; (result == null) && (i < conditionalFormats.Count); i++)
            {
                ConditionalFormat conditionalFormat = conditionalFormats[i];
                if (conditionalFormat.Hit(cell))
                {
                    result = conditionalFormat.FormatStyle;
                }
            }
            return result;
        }

        public override void UpdateVariables(IEnumerable<Elements.Members.Variables.IVariableMember> variables)
        {
            // Every conditional format receives the same variable collection, and none is skipped.
            foreach (var conditionalFormat in conditionalFormats)
            {
                conditionalFormat.UpdateVariables(variables);
            }
        }
    }
}
