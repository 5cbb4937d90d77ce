/*
 * Row format with one style for leaf nodes, captioned "Leaf Nodes"; everything else is inherited
 * from SingleFormatStyleRowFormat.
 */
using Newtonsoft.Json;
using System;

namespace QuasaRia.Core.Olap.Reports.Formatting.Rows.Hierarchies
{
    [JsonObject(MemberSerialization.OptIn)]
    public class LeafLevelFormat : SingleFormatStyleRowFormat
    {
        public override String Caption
        {
            get
            {
                return "Leaf Nodes";
            }
        }
    }
}
