/*
 * Row format with one style for the grand total row, captioned "Grand Total"; everything else is
 * inherited.
 */
using Newtonsoft.Json;
using System;

namespace QuasaRia.Core.Olap.Reports.Formatting.Rows.Subtotals
{
    [JsonObject(MemberSerialization.OptIn)]
    public class GrandTotalRowFormat : SingleFormatStyleRowFormat
    {
        public override String Caption
        {
            get
            {
                return "Grand Total";
            }
        }
    }
}
