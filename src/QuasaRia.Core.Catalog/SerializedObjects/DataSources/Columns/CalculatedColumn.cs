/*
 * Describes a column whose value comes from a list of SQL clauses, each serialized as a Sql
 * element, plus a flag read from the allowPlanningSubmission attribute.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Serialization;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Sql;

namespace QuasaRia.Core.Catalog.SerializedObjects.DataSources.Columns
{
    [DebuggerDisplay("Name = {Name}, DataType = {DataType}")]
    [XmlType(Namespace = CatalogXmlNavigator.XmlNamespace)]
    public class CalculatedColumn : Column
    {
        [XmlArray]
        [XmlArrayItem(ElementName = "Sql")]
        public List<SqlClause> Expressions { get; set; }

        /// <summary>
        /// Left false when the attribute is absent, since bool defaults to false.
        /// </summary>
        [XmlAttribute(AttributeName = "allowPlanningSubmission")]
        public bool AllowPlanningSubmission { get; set; }
    }
}
