/*
 * Derives from ColumnValueNotEqualTo without new members. Its distinct type keeps it unequal to
 * its base when column and value are the same.
 */
using System.Diagnostics;
using System.Xml.Serialization;

namespace QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria
{
    [XmlType(Namespace = "http://www.quasaria.uk/Catalog")]
    [DebuggerDisplay("[{" + nameof(TableName) + "}].[{" + nameof(Column) + "}] <> {" + nameof(Value) + "}")]
    public class ColumnValueNotEqualToParameter : ColumnValueNotEqualTo
    {
    }
}
