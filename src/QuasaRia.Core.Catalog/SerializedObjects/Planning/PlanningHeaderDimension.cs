/*
 * Holds the header dimension settings of a cube's planning properties as six plain attribute
 * strings. Each is null when its attribute is missing, and nothing here resolves them.
 */
using QuasaRia.Core.Catalog.SerializedObjects.TypedProviders;
using System.Xml.Serialization;

namespace QuasaRia.Core.Catalog.SerializedObjects.Planning
{
    /// <summary>
    /// The root element name matches the HeaderDimension element that CubePlanningProperties uses
    /// for this property, so the same XML reads either way.
    /// </summary>
    [XmlRoot(
        Namespace = CatalogXmlNavigator.XmlNamespace, ElementName = "HeaderDimension")]
    [XmlType(Namespace = CatalogXmlNavigator.XmlNamespace)]
    public class PlanningHeaderDimension
    {
        [XmlAttribute(AttributeName = "dimension")]
        public string DimensionName { get; set; }

        [XmlAttribute(AttributeName = "table")]
        public string TableName { get; set; }

        [XmlAttribute(AttributeName = "keyColumn")]
        public string KeyColumnName { get; set; }

        [XmlAttribute(AttributeName = "detailTable")]
        public string DetailTableName { get; set; }

        [XmlAttribute(AttributeName = "refColumn")]
        public string RefColumnName { get; set; }

        [XmlAttribute(AttributeName = "relationship")]
        public string RelationshipName { get; set; }
    }
}
