/*
 * Maps a dimension name to the name of a substitute dimension, read from the dimension and
 * substitute attributes.
 */
using System.Diagnostics;
using System.Xml.Serialization;

namespace QuasaRia.Core.Catalog.SerializedObjects.Planning
{
    [XmlType(Namespace = CatalogXmlNavigator.XmlNamespace)]
    [DebuggerDisplay("Dimension = {DimensionName}")]
    public class PlanningSubstituteDimensionLink
    {
        [XmlAttribute(AttributeName = "dimension")]
        public string DimensionName { get; set; }

        [XmlAttribute(AttributeName = "substitute")]
        public string SubstituteDimensionName { get; set; }
    }
}
