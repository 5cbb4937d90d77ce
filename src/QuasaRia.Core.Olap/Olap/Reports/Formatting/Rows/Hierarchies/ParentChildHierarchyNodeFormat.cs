/*
 * Row format with one style for parent-child hierarchy nodes, captioned "Hierarchy Node"; all
 * other behaviour is inherited.
 */
using Newtonsoft.Json;
using System;

namespace QuasaRia.Core.Olap.Reports.Formatting.Rows.Hierarchies
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ParentChildHierarchyNodeFormat : SingleFormatStyleRowFormat
    {
        public override String Caption
        {
            get
            {
                return "Hierarchy Node";
            }
        }
    }
}
