/*
 * Holds the style for one column header placement: a placement tuple and a single FormatStyle,
 * with no conditional rules or width. Merge completes the style from a DefaultColumnHeaderFormat,
 * and Clone copies both the style and the placement. Equals and GetHashCode look at the style
 * alone. Row-based styling throws, and reset always reports success.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members.Data.Values;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats;
using QuasaRia.Core.Olap.Reports.Formatting.Defaults;
using QuasaRia.Core.Olap.Reports.Results.Grid;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.Core.Serialization.Reports;
using QuasaRia.Core.Utilities;

namespace QuasaRia.Core.Olap.Reports.Formatting.Columns
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class ColumnHeaderFormat : Format, IHasPlacementTuple
    {
        /// <summary>
        /// Starts as an empty tuple; the setter rejects null because Caption and Clone read it
        /// without a null check.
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
        /// Starts as a new empty style; the setter rejects null because Merge calls into it
        /// directly.
        /// </summary>
        [JsonProperty]
        protected FormatStyle formatStyle = new FormatStyle();
        public FormatStyle FormatStyle
        {
            get
            {
                return this.formatStyle;
            }
            set
            {
                Contract.RequiresNotNull(value, nameof(value));
                this.formatStyle = value;
            }
        }

        /// <summary>
        /// Nothing here can reference missing elements, so loading always succeeds.
        /// </summary>
        public override bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            return true;
        }

        /// <summary>
        /// Header styling is read from FormatStyle; the row-based call always throws.
        /// </summary>
        public override FormatStyle GetFormatStyle(ResultsRow row)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Only the placement tuple can hold variables; the style is left as it is.
        /// </summary>
        public override void UpdateVariables(IEnumerable<IVariableMember> variables)
        {
            this.placementTuple.UpdateVariableValues(variables);
        }

        /// <summary>
        /// Deep-copies style and placement so the clone can be edited independently.
        /// </summary>
        public override object Clone()
        {
            var clone = (ColumnHeaderFormat) this.MemberwiseClone();
            // The null-conditional keeps a null style null in the clone instead of throwing.
            clone.formatStyle = (FormatStyle) this.formatStyle?.Clone();
            clone.placementTuple = new OlapTuple(this.placementTuple);
            return clone;
        }

        /// <summary>
        /// Returns a new empty list on each call, so a header offers no data formats to choose
        /// from.
        /// </summary>
        public IEnumerable<DataFormat> AvailableDataFormats()
        {
            return new List<DataFormat>();
        }

        /// <summary>
        /// Compares type and style only; placement tuple is ignored, matching GetHashCode.
        /// </summary>
        public override bool Equals(object obj)
        {
            // A null obj gives a null type and so false. A subclass instance also compares
            // unequal, because the exact runtime types must match.
            var isEqual = this.GetType() == obj?.GetType();
            if (isEqual)
            {
                var otherCast = obj as ColumnHeaderFormat;
                // Uses ==, which is reference equality unless FormatStyle overloads it.
                isEqual = this.formatStyle == otherCast.formatStyle;
            }

            return isEqual;
        }

        public override int GetHashCode()
        {
            // Hashes the style alone with seed 1, matching Equals, so two formats that differ only
            // in placement land in the same bucket.
            return HashCodeGenerator.Generate(new object[] { this.formatStyle }, 1);
        }

        /// <summary>
        /// Values set here take precedence; gaps are filled from the default header style.
        /// </summary>
        public void Merge(DefaultColumnHeaderFormat defaultColumnFormat)
        {
            // Goes through the property setter, which rejects a null result from Merge.
            this.FormatStyle = this.FormatStyle.Merge(defaultColumnFormat.FormatStyle);
        }
    }
}
