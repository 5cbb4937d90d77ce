/*
 * Format for the report title, holding one style and the fixed caption "Report Title". Row-based
 * operations do not apply: GetFormatStyle and UpdateVariables throw NotSupportedException, and no
 * data formats are offered. Clone deep-copies the style, and equality requires the exact runtime
 * type and then compares only the style.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Reports.Formatting.Alignment;
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats;
using QuasaRia.Core.Serialization.Reports;
using QuasaRia.Core.Olap.Reports.Results.Grid;
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using QuasaRia.Core.Utilities;

namespace QuasaRia.Core.Olap.Reports.Formatting.Title
{
    [JsonObject(MemberSerialization.OptIn)]
    public class TitleFormat : Format
    {
        public override String Caption
        {
            get
            {
                return "Report Title";
            }
        }

        [JsonProperty]
        protected FormatStyle formatStyle = new FormatStyle();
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

        public override Boolean ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            // There is nothing to reset, so success is always reported.
            return true;
        }

        public override FormatStyle GetFormatStyle(ResultsRow row)
        {
            // Callers must read FormatStyle directly, because asking for a style per row always
            // throws.
            throw new NotSupportedException();
        }

        public override void UpdateVariables(IEnumerable<IVariableMember> variables)
        {
            throw new NotSupportedException();
        }

        public override Object Clone()
        {
            // MemberwiseClone alone would share the style object, so the style is cloned
            // separately to keep edits on the copy from reaching the original.
            TitleFormat formatClone = (TitleFormat)MemberwiseClone();
            formatClone.formatStyle = (FormatStyle)formatStyle?.Clone();
            return formatClone;
        }

        public IEnumerable<DataFormat> AvailableDataFormats()
        {
            // A new empty list is returned on each call.
            return new List<DataFormat>();
        }

        public override Boolean Equals(Object obj)
        {
            if (GetType() != obj?.GetType())
            {
                return false;
            }

            Boolean result = true;

            TitleFormat other = obj as TitleFormat;

            result &= formatStyle == other.formatStyle;

            return result;
        }

        public override Int32 GetHashCode()
        {
            // The hash is seeded with 1 and fed only the style, matching what Equals compares.
            return HashCodeGenerator.Generate(new Object[] { formatStyle }, 1);
        }
    }
}
