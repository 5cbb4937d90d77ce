/*
 * Negated null test that reuses every member of IsNull; only its type and display differ.
 */
using System.Diagnostics;
using System.Xml.Serialization;

namespace QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria.Nulls
{
    [XmlType(Namespace = "http://www.quasaria.uk/Catalog")]
    [DebuggerDisplay("[{" + nameof(TableName) + "}].[{" + nameof(ColumnName) + "}] Is Not Null")]
    public class IsNotNull : IsNull
    {
    }
}
