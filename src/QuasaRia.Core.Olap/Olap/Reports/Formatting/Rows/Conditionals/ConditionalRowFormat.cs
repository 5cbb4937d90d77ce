/*
 * Row format whose style is chosen per row by a list of conditional formats, captioned by a
 * free-text description. GetFormatStyle walks the formats in list order and returns the style of
 * the first one that hits any cell in the row, so list order sets priority. Clone deep-copies the
 * list, and variable updates and non-persistable resets are passed on to every conditional format.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Reports.Formatting.Conditionals;
using QuasaRia.Core.Olap.Reports.Results.Grid;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.Core.Serialization.Reports;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.Core.Olap.Reports.Formatting.Rows.Conditionals
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ConditionalRowFormat : RowFormat, IHasConditionalFormats
    {
        [JsonProperty]
        private String description;

        [JsonProperty]
        private List<ConditionalFormat> conditionalFormats = new List<ConditionalFormat>();

        public override String Caption
        {
            get
            {
                return Description;
            }
        }

        public IEnumerable<ConditionalFormat> ConditionalFormats
        {
            get
            {
                return conditionalFormats;
            }
        }

        public String Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }

        public IEnumerable<ConditionalFormatSelectionMode> AllowedSelectionModes
        {
            get
            {
                // Both modes are offered, and a new array is returned on each read.
                return new[] { ConditionalFormatSelectionMode.Values, ConditionalFormatSelectionMode.MultipleDimensionMembers };
            }
        }

        public ConditionalFormat CreateConditionalFormat(IEnumerable<Dimension> dimensions)
        {
            return new ConditionalFormat(AllowedSelectionModes, dimensions)
            {
                SelectionMode = AllowedSelectionModes.First()
            };
        }

        public void ReplaceConditionalFormats(IEnumerable<ConditionalFormat> conditionalFormats)
        {
            Contract.RequiresNotNull(conditionalFormats, nameof(conditionalFormats));

            this.conditionalFormats.Clear();
            this.conditionalFormats.AddRange(conditionalFormats);
        }

        public override Object Clone()
        {
            ConditionalRowFormat clone = (ConditionalRowFormat)base.Clone();

            // Each format is cloned, so the copy's overrides can change independently of this
            // instance.
            clone.conditionalFormats = new List<ConditionalFormat>(
                ConditionalFormats.Select(f => (ConditionalFormat)f.Clone()));

            return clone;
        }

        public override Boolean ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            Boolean result = true;

            // Every conditional format is reset even after one returns false, because the lambda
            // runs for all items and only ANDs its result in.
            conditionalFormats.ForEach(c => result &= c.ResetNonPersistables(args));

            return result;
        }

        public override FormatStyle GetFormatStyle(ResultsRow row)
        {
            FormatStyle result = null;

            // Both loops stop as soon as a style is found; with formats A then B, where B hits
            // cell 0 and A hits cell 3, A's style wins because A is checked against the whole row
            // before B is tried.
            for (Int32 conditionalFormatIndex = 0; result == null && conditionalFormatIndex < conditionalFormats.Count; conditionalFormatIndex++)
            {
                ConditionalFormat conditionalFormat = conditionalFormats[conditionalFormatIndex];

                for (Int32 cellIndex = 0; result == null && cellIndex < row.Count(); cellIndex++)
                {
                    DataCell cell = row[cellIndex];

                    if (conditionalFormat.Hit(cell))
                    {
                        result = conditionalFormat.FormatStyle;
                    }
                }
            }

            // The result is null when no conditional format hits any cell, including when the list
            // is empty.
            return result;
        }

        public override void UpdateVariables(IEnumerable<IVariableMember> variables)
        {
            foreach (ConditionalFormat conditionalFormat in conditionalFormats)
            {
                conditionalFormat.UpdateVariables(variables);
            }
        }
    }
}
