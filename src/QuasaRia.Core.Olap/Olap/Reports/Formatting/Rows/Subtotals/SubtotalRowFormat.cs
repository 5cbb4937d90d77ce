/*
 * Row format with one style for subtotal rows, captioned "Subtotal"; everything else comes from
 * SingleFormatStyleRowFormat.
 */
using Newtonsoft.Json;
using System;

namespace QuasaRia.Core.Olap.Reports.Formatting.Rows.Subtotals
{
    [JsonObject(MemberSerialization.OptIn)]
    public class SubtotalRowFormat : SingleFormatStyleRowFormat
    {
        public override String Caption
        {
            get
            {
                return "Subtotal";
            }
        }
    }
}
