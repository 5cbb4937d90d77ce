/*
 * Names one dimension by a name attribute, used as list items in mappings and selections.
 */
using System.Xml.Serialization;

namespace QuasaRia.Core.Catalog.SerializedObjects.Dimensions
{
    [XmlType(Namespace = "http://www.quasaria.uk/Catalog")]
    public class DimensionReference
    {
        [XmlAttribute(AttributeName = "name")]
        public string DimensionName { get; set; }
    }
}
