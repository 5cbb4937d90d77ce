/*
 * Default formatting for report columns, adding an optional column width and a list of conditional
 * overrides to the style and type inherited from DefaultFormat. FormatType decides which overrides
 * are allowed: only a value column gets a selection mode, so CreateConditionalFormat throws for
 * every other type. Clone deep-copies the override list, while Equals and GetHashCode consider
 * only the base fields plus the column width.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Reports.Formatting.Alignment;
using QuasaRia.Core.Olap.Reports.Formatting.Conditionals;
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats;
using QuasaRia.Core.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.Core.Olap.Reports.Formatting.Defaults
{
    [JsonObject(MemberSerialization.OptIn)]
    public class DefaultColumnFormat : DefaultFormat, IHasConditionalFormats, IHasColumnWidth
    {
        /// <summary>
        /// Null means no explicit width; the setter stores a set value only if it is above zero.
        /// </summary>
        [JsonProperty]
        protected Int32? columnWidth;
        [JsonProperty]
        protected List<ConditionalFormat> conditionalFormats = new List<ConditionalFormat>();

        public Int32? ColumnWidth
        {
            get
            {
                return columnWidth;
            }
            set
            {
                if (value != null)
                {
                    Contract.Requires<ArgumentException>(value.Value > 0, $"ColumnWidth must be a positive number.  Attempted value: {value.Value}.");
                }

                columnWidth = value;
            }
        }

        public IEnumerable<ConditionalFormat> ConditionalFormats
        {
            get
            {
                return conditionalFormats;
            }
        }

        /// <summary>
        /// Built fresh on every read: it holds Values for a value column and is empty for every
        /// other type.
        /// </summary>
        public IEnumerable<ConditionalFormatSelectionMode> AllowedSelectionModes
        {
            get
            {
                List<ConditionalFormatSelectionMode> selectionModes = new List<ConditionalFormatSelectionMode>();
                if (FormatType == DefaultFormatType.ValueColumn)
                {
                    selectionModes.Add(ConditionalFormatSelectionMode.Values);
                }
                return selectionModes;
            }
        }

        public ConditionalFormat CreateConditionalFormat(IEnumerable<Dimension> dimensions)
        {
            if (!AllowedSelectionModes.Any())
            {
                throw new InvalidOperationException($"Default format type '{formatType}' does not support conditional overrides.");
            }

            ConditionalFormat format = new ConditionalFormat(AllowedSelectionModes, dimensions);
            // Value-column overrides start with right horizontal alignment; other types never
            // reach this point because of the check above.
            if (FormatType == DefaultFormatType.ValueColumn)
            {
                format.FormatStyle.HorizontalAlignment = HorizontalAlignment.Right;
            }

            // Only Values can be allowed here, so it becomes the initial selection mode.
            format.SelectionMode = AllowedSelectionModes.First();

            return format;
        }

        public void ReplaceConditionalFormats(IEnumerable<ConditionalFormat> conditionalFormats)
        {
            Contract.RequiresNotNull(conditionalFormats, nameof(conditionalFormats));

            // Clearing first makes the call a full replacement rather than an append, and the same
            // list instance is kept.
            this.conditionalFormats.Clear();
            this.conditionalFormats.AddRange(conditionalFormats);
        }

        public override Boolean Equals(Object obj)
        {
            Boolean result = base.Equals(obj);
            if (result)
            {
                // base.Equals has already required the exact same runtime type, so this cast
                // cannot yield null.
                DefaultColumnFormat other = obj as DefaultColumnFormat;
                result = result && columnWidth == other.columnWidth;
            }

            return result;
        }

        public override Int32 GetHashCode()
        {
            return HashCodeGenerator.Generate(new Object[] { columnWidth }, base.GetHashCode());
        }

        public override Object Clone()
        {
            DefaultColumnFormat clone = (DefaultColumnFormat)base.Clone();

            // Each conditional format is cloned, so edits to the copy's overrides leave the
            // original untouched.
            clone.conditionalFormats = new List<ConditionalFormat>(conditionalFormats.Select(cf => (ConditionalFormat)cf.Clone()));

            return clone;
        }
    }
}
