/*
 * Names a column, a list of values and a negate flag, all read from XML attributes.
 */
using System.Xml.Serialization;

namespace QuasaRia.Core.Catalog.SerializedObjects.Dimensions.MemberSelections
{
	[XmlType(Namespace = "http://www.quasaria.uk/Catalog")]
    public class ActiveAttribute
    {
        [XmlAttribute("column")]
        public string Column { get; set; }

        [XmlAttribute("values")]
        public string Values { get; set; }

        [XmlAttribute("negate")]
        public bool Negate { get; set; }

        /// <summary>
        /// Holds just a comma; being static, it is shared by all instances.
        /// </summary>
        public static char[] ColumnValueSeparator = new[] { ',' };
    }
}
