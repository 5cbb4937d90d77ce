/*
 * Negated blank test that reuses the table, column, equality and reset logic of IsBlank.
 */
using System.Diagnostics;
using System.Xml.Serialization;

namespace QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria.Blanks
{
    [XmlType(Namespace = "http://www.quasaria.uk/Catalog")]
    [DebuggerDisplay("[{" + nameof(TableName) + "}].[{" + nameof(ColumnName) + "}] Is Not Blank")]
    public class IsNotBlank : IsBlank
    {
    }
}
