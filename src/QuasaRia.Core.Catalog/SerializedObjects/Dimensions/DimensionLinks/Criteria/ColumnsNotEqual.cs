/*
 * Inequality form of ColumnsEqual with no new members. Its exact type keeps it from equalling a
 * ColumnsEqual on the same columns.
 */
using System.Diagnostics;
using System.Xml.Serialization;

namespace QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria
{
	[XmlType(Namespace = "http://www.quasaria.uk/Catalog")]
	[DebuggerDisplay("[{" + nameof(LeftTableName) + "}].[{" + nameof(LeftColumn) + "}] <> [RightTableName].[{" + nameof(RightColumn) + "}]")]
	public class ColumnsNotEqual : ColumnsEqual
    {
    }
}
