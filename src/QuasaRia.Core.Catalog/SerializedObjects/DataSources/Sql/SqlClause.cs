/*
 * Carries one SQL fragment tagged with the dialect it is written in. It serializes as an element
 * whose attributes give the dialect and the referenced tables, and whose text body is the
 * expression.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
using QuasaRia.Core.Data;

namespace QuasaRia.Core.Catalog.SerializedObjects.DataSources.Sql
{
    [XmlType(Namespace = "http://www.quasaria.uk/Catalog")]
    [DebuggerDisplay("Dialect = {Dialect}, Expression={Expression}")]
    public class SqlClause
    {
        [XmlAttribute(AttributeName = "dialect")]
        public SqlDialect Dialect { get; set; }

        /// <summary>
        /// A comma-separated list of TableNames
        /// </summary>
        [XmlAttribute(AttributeName = "references")]
        public string References { get; set; }

        /// <summary>
        /// Hidden from IntelliSense.
        /// </summary>
        [XmlText]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string Expression { get; set; }
    }
}
