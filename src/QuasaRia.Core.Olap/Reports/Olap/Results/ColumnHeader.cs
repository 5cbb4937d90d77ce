/*
 * Column header cell: adds a caption, the id of the column definition it came from, a column type
 * and visibility flags to the base tuple and cell type.
 */
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Reports.Olap.Columns;
using QuasaRia.Core.Reports.Olap.Results;
using Newtonsoft.Json;
using System;
using System.Diagnostics;

namespace QuasaRia.Core.Reports.Olap.Results
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    [DebuggerDisplay("Caption = {Caption}")]
    public class ColumnHeader : Cell
    {
        [JsonProperty]
        private string caption;

        public string Caption
        {
            get
            {
                return this.caption;
            }

            set
            {
                this.caption = value;
            }
        }

        public bool HasUserDefinedCaption { get; set; }

        [JsonProperty]
        public Guid ColumnDefinitionId { get; set; }

        public ColumnType ColumnType { get; set; }

        /// <summary>
        /// Written to JSON even when it holds its default, and starts as true.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public bool Visible { get; set; } = true;

        /// <summary>
        /// Not serialized, unlike Visible, so it is true again after deserialization.
        /// </summary>
        public bool ColumnHasData { get; set; } = true;

        public override object Clone()
        {
            return base.Clone();
        }
    }
}
