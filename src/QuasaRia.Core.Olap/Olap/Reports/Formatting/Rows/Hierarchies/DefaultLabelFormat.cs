/*
 * Row format with one style for label nodes, captioned "Label Nodes"; all its behaviour comes from
 * SingleFormatStyleRowFormat.
 */
using Newtonsoft.Json;
using System;

namespace QuasaRia.Core.Olap.Reports.Formatting.Rows.Hierarchies
{
    [JsonObject(MemberSerialization.OptIn)]
    public class DefaultLabelFormat : SingleFormatStyleRowFormat
    {
        public override String Caption
        {
            get
            {
                return "Label Nodes";
            }
        }
    }
}
