/*
 * Describes a link criterion where a column of one table falls between a start column and an end
 * column of a range table. The names come from XML; the resolved Column objects are not serialized
 * and are set elsewhere. ResetNonPersistables expects a Relationship as state and fills blank
 * table names from it. Equality uses the five name strings, and Clone copies the three resolved
 * columns deeply.
 */
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Relationships;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Utilities;

namespace QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Between
{
    [XmlType(Namespace = "http://www.quasaria.uk/Catalog")]
    [DebuggerDisplay("[{" + nameof(TableName) + "}].[{" + nameof(Column) + "}] Between [{" + nameof(RangeTableName) + "}].[{" + nameof(RangeStartColumn) + "}] And [{" + nameof(RangeTableName) + "}].[{" + nameof(RangeEndColumn) + "}]")]
    public class BetweenColumns : LinkCriteria, IHasTableName
    {
        [XmlAttribute(AttributeName = "table")]
        public string TableName { get; set; }

        [XmlAttribute(AttributeName = "column")]
        public string Column { get; set; }

        [XmlIgnore]
        public Column DatabaseColumn { get; set; }

        [XmlAttribute(AttributeName = "rangeTable")]
        public string RangeTableName { get; set; }

        [XmlAttribute(AttributeName = "rangeStartColumn")]
        public string RangeStartColumn { get; set; }

        [XmlIgnore]
        public Column RangeStartDatabaseColumn { get; set; }

        [XmlAttribute(AttributeName = "rangeEndColumn")]
        public string RangeEndColumn { get; set; }

        [XmlIgnore]
        public Column RangeEndDatabaseColumn { get; set; }

        public override int GetHashCode()
        {
            return HashCodeGenerator.Generate(new[] { TableName, Column, RangeTableName, RangeStartColumn, RangeEndColumn });
        }

        public override bool Equals(object obj)
        {
            // An exact type match is required, so a subclass with the same names never equals a
            // BetweenColumns.
            if (obj == null || GetType() != obj.GetType())
                return false;

            BetweenColumns other = (BetweenColumns)obj;
            string[] thisValues = new[] { this.TableName, this.Column, this.RangeTableName, this.RangeStartColumn, this.RangeEndColumn };
            string[] otherValues = new[] { other.TableName, other.Column, other.RangeTableName, other.RangeStartColumn, other.RangeEndColumn };

            // Compares position by position with ordinal string equality. Names that differ only
            // in case are unequal, and two nulls in the same slot match.
            return thisValues.SequenceEqual(otherValues);   
        }

        public override void ResetNonPersistables(ICatalogProvider catalogProvider, object state)
        {
            // Any other non-null state throws InvalidCastException. A null state throws only when
            // a table name is blank.
            Relationship relationship = (Relationship)state;

            if (string.IsNullOrWhiteSpace(TableName))
                TableName = relationship.TableName;

            // A blank range table defaults to the relationship's foreign table. For example, on a
            // relationship from Sales to Calendar, a blank TableName becomes Sales and a blank
            // RangeTableName becomes Calendar.
            if (string.IsNullOrWhiteSpace(RangeTableName))
                RangeTableName = relationship.ForeignTableName;
        }

        public override object Clone()
        {
            var cloned = (BetweenColumns)this.MemberwiseClone();

            cloned.DatabaseColumn = (Column)this.DatabaseColumn?.Clone();
            cloned.RangeStartDatabaseColumn = (Column)this.RangeStartDatabaseColumn?.Clone();
            cloned.RangeEndDatabaseColumn = (Column)this.RangeEndDatabaseColumn?.Clone();

            return cloned;
        }
    }
}
