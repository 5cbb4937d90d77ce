/*
 * Names a value dimension and an optional target; DimensionMapping lists only the non-empty
 * targets.
 */
using System.Xml.Serialization;

namespace QuasaRia.Core.Catalog.SerializedObjects.Dimensions
{
    [XmlType(Namespace = "http://www.quasaria.uk/Catalog")]
    public class ValueDimensionReference
    {
        [XmlAttribute(AttributeName = "name")]
        public string DimensionName { get; set; }

        [XmlAttribute(AttributeName = "target")]
        public string Target { get; set; }
    }
}
