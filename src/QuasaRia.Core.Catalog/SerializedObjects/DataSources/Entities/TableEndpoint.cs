/*
 * Pairs a table name with endpoint and cache strings read from XML attributes; it is not a catalog
 * object, so it has no reset step.
 */
using System.Diagnostics;
using System.Xml.Serialization;

namespace QuasaRia.Core.Catalog.SerializedObjects.DataSources.Entities
{
    [DebuggerDisplay("TableEndpoint = {TableName}")]
    [XmlType(Namespace = CatalogXmlNavigator.XmlNamespace)]
    public class TableEndpoint
    {
        [XmlAttribute(AttributeName = "tableName")]
        public string TableName { get; set; }

        [XmlAttribute(AttributeName = "endpoint")]
        public string Endpoint { get; set; }

        [XmlAttribute(AttributeName = "cache")]
        public string Cache { get; set; }
    }
}
