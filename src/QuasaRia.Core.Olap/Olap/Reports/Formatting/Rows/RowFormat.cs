/*
 * Abstract base for row formats that adds an optional row height to Format.
 */
using QuasaRia.Core.Contracts;
using Newtonsoft.Json;
using System;

namespace QuasaRia.Core.Olap.Reports.Formatting.Rows
{
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class RowFormat : Format, IHasRowHeight
    {
        [JsonProperty]
        private Int32? rowHeight;
        public Int32? RowHeight
        {
            get
            {
                return rowHeight;
            }
            set
            {
                if (value != null)
                {
                    // Null leaves the height unset; zero passes, and only negative heights fail
                    // the contract.
                    Contract.Requires<ArgumentException>(value >= 0, $"RowHeight should be a positive number.  Attempted value: {value}.");
                }

                rowHeight = value;
            }
        }
    }
}
