/*
 * Single-style row format for one hierarchy level, identified by a zero-based depth.
 */
using QuasaRia.Core.Contracts;
using Newtonsoft.Json;
using System;

namespace QuasaRia.Core.Olap.Reports.Formatting.Rows.Hierarchies
{
    [JsonObject(MemberSerialization.OptIn)]
    public class LevelFormat : SingleFormatStyleRowFormat
    {
        [JsonProperty]
        protected Int32 depth;

        public override String Caption
        {
            get
            {
                // Depth is zero-based but shown one-based: depth 0 gives "Level 1" and depth 2
                // gives "Level 3".
                return $"Level {depth + 1}";
            }
        }

        public Int32 Depth
        {
            get
            {
                return depth;
            }
            set
            {
                // Negative depths fail the contract.
                Contract.Requires<ArgumentException>(value >= 0, "Level must be greater than or equal to 0");

                depth = value;
            }
        }
    }
}
