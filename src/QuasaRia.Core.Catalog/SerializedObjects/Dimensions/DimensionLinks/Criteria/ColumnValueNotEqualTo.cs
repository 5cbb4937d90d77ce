/*
 * A ColumnValue with an inequality display. It adds nothing, so only its type tells it apart, and
 * Equals checks that type.
 */
using System.Diagnostics;
using System.Xml.Serialization;

namespace QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria
{
	[XmlType(Namespace = "http://www.quasaria.uk/Catalog")]
	[DebuggerDisplay("[{" + nameof(TableName) + "}].[{" + nameof(Column) + "}] <> {" + nameof(Value) + "}")]
	public class ColumnValueNotEqualTo : ColumnValue
    {
    }
}
