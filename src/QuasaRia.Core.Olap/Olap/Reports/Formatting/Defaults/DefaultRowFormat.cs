/*
 * Report-wide default row format that adds an optional row height to DefaultFormat; equality and
 * hashing include that height.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Utilities;
using Newtonsoft.Json;
using System;

namespace QuasaRia.Core.Olap.Reports.Formatting.Defaults
{
    [JsonObject(MemberSerialization.OptIn)]
    public class DefaultRowFormat : DefaultFormat, IHasRowHeight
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
                    // Null clears the height; zero is accepted, and only negative values fail the
                    // contract.
                    Contract.Requires<ArgumentException>(value >= 0, $"RowHeight should be a positive number.  Attempted value: {value}.");
                }

                rowHeight = value;
            }
        }

        public override Boolean Equals(Object obj)
        {
            Boolean result = base.Equals(obj);
            if (result)
            {
                // The base check already demanded the same runtime type, so this cast is never
                // null.
                DefaultRowFormat other = obj as DefaultRowFormat;
                result = result && rowHeight == other.rowHeight;
            }

            return result;
        }

        public override Int32 GetHashCode()
        {
            // The base hash seeds the generator, so the type and style still feed the result.
            return HashCodeGenerator.Generate(new Object[] { rowHeight }, base.GetHashCode());
        }
    }
}
