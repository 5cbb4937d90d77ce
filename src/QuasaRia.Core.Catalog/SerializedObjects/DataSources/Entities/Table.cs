/*
 * An entity bound to a schema and a table name, with endpoint and cache strings from XML; columns,
 * exclusions and reset behavior come from the base entity.
 */
using System.Diagnostics;
using System.Xml.Serialization;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Columns;

namespace QuasaRia.Core.Catalog.SerializedObjects.DataSources.Entities
{
    [DebuggerDisplay("Name = {Name}, Schema={Schema}, TableName={TableName}, ColumnCount={Columns.Count}")]
    [XmlRoot(Namespace = CatalogXmlNavigator.XmlNamespace)]
    public class Table : Entity
    {
        [XmlAttribute(AttributeName = "schema")]
        public string Schema { get; set; }

        [XmlAttribute(AttributeName = "table")]
        public string TableName { get; set; }

        /// <summary>
        /// Stored as a plain string; nothing in this class interprets it.
        /// </summary>
        [XmlAttribute(AttributeName = "endpoint")]
        public string Endpoint { get; set; }

        [XmlAttribute(AttributeName = "cache")]
        public string Cache { get; set; }
    }
}
