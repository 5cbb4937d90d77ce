/*
 * Base cell: an OLAP tuple that places the cell plus a CellType, and only these two members are
 * serialized to JSON.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Tuples;
using System.Collections.Generic;
using QuasaRia.Core.Olap.Reports.Results;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace QuasaRia.Core.Reports.Olap.Results
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class Cell : System.ICloneable
    {
        [JsonProperty]
        public OlapTuple Tuple { get; private set; }

        [JsonProperty]
        [JsonConverter(typeof(StringEnumConverter))]
        public CellType CellType { get; set; }

        public Cell()
        {
            Tuple = new OlapTuple();
        }

        /// <summary>
        /// Stores the caller's tuple itself, so later AddOlapElement calls also change that tuple.
        /// </summary>
        public Cell(OlapTuple tuple)
        {
            Contract.RequiresNotNull(tuple, nameof(tuple));

            Tuple = tuple;
        }

        public void AddOlapElement(OlapElement element)
        {
            Tuple.Add(element);
        }

        public void AddOlapElements(IEnumerable<OlapElement> elements)
        {
            Tuple.AddRange(elements);
        }

        public virtual object Clone()
        {
            // MemberwiseClone copies the fields, then the tuple is replaced by a new OlapTuple
            // built from the old one, so elements added to the clone go to its own tuple instance.
            var clonedCell = (Cell)MemberwiseClone();
            clonedCell.Tuple = new OlapTuple(Tuple);
            return clonedCell;
        }
    }
}
