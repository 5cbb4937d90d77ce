/*
 * An entity defined by SQL clauses serialized as Sql elements, plus the table endpoints it
 * references; both lists start empty, so a missing XML element yields an empty list.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Serialization;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Columns;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Sql;

namespace QuasaRia.Core.Catalog.SerializedObjects.DataSources.Entities
{
    [DebuggerDisplay("Name = {Name}, ColumnCount={Columns.Count}")]
    [XmlRoot(Namespace = CatalogXmlNavigator.XmlNamespace)]
    public class View : Entity
    {
        [XmlArray]
        [XmlArrayItem(ElementName = "Sql")]
        public List<SqlClause> Expressions { get; set; } = new List<SqlClause>();

        [XmlArray]
        [XmlArrayItem(ElementName = "TableEndpoint", Type = typeof(TableEndpoint))]
        public List<TableEndpoint> ReferencedTableEndpoints { get; set; } = new List<TableEndpoint>();
    }
}
