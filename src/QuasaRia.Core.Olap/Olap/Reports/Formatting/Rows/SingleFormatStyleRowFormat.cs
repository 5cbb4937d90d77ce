/*
 * Base for row formats that apply one fixed style to every row, whatever the row holds. Both Merge
 * overloads clone this format and fill its gaps from a default row format or from another
 * single-style format, so this instance stays unchanged. Clone deep-copies the style, so merges
 * never touch the source's style.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Reports.Formatting.Defaults;
using QuasaRia.Core.Olap.Reports.Results.Grid;
using QuasaRia.Core.Serialization.Reports;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace QuasaRia.Core.Olap.Reports.Formatting.Rows
{
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class SingleFormatStyleRowFormat : RowFormat
    {
        [JsonProperty]
        private FormatStyle formatStyle = new FormatStyle();
        public FormatStyle FormatStyle
        {
            get
            {
                return formatStyle;
            }
            set
            {
                Contract.RequiresNotNull(value, nameof(value));

                formatStyle = value;
            }
        }

        public override FormatStyle GetFormatStyle(ResultsRow row)
        {
            // The row is ignored; every row gets the same style.
            return formatStyle;
        }

        public override Boolean ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            return true;
        }

        public SingleFormatStyleRowFormat Merge(DefaultRowFormat defaultRowFormat)
        {
            SingleFormatStyleRowFormat result = (SingleFormatStyleRowFormat)Clone();

            // The style is merged on the clone, so this instance's style stays as it was.
            result.formatStyle = result.formatStyle.Merge(defaultRowFormat.FormatStyle);

            // Row height is taken from the default only when this format has none; a height of 0
            // counts as set.
            if (result.RowHeight == null)
            {
                result.RowHeight = defaultRowFormat.RowHeight;
            }

            return result;
        }

        public SingleFormatStyleRowFormat Merge(SingleFormatStyleRowFormat other)
        {
            SingleFormatStyleRowFormat result = (SingleFormatStyleRowFormat)Clone();

            result.formatStyle = result.formatStyle.Merge(other.FormatStyle);

            // This tests the instance rather than the clone, which gives the same answer because
            // the clone copied RowHeight.
            if (RowHeight == null)
            {
                result.RowHeight = other.RowHeight;
            }

            return result;
        }

        public override Object Clone()
        {
            SingleFormatStyleRowFormat result = (SingleFormatStyleRowFormat)base.Clone();

            result.FormatStyle = (FormatStyle)FormatStyle?.Clone();
            
            return result;
        }

        public override void UpdateVariables(IEnumerable<IVariableMember> variables)
        {
        }
    }
}
