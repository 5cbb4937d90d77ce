/*
 * Describes a criterion that a column on the left table equals a column on the right table.
 * ResetNonPersistables takes a Relationship as state and fills blank left and right table names
 * from its table and foreign table. Equals compares column names only, and Clone copies both
 * resolved Column objects deeply.
 */
using System.Diagnostics;
using System.Xml.Serialization;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Columns;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Relationships;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Utilities;
using Column = QuasaRia.Core.Data.Columns.Column;

namespace QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria
{
    [XmlType(Namespace = "http://www.quasaria.uk/Catalog")]
    [DebuggerDisplay("[{" + nameof(LeftTableName) + "}].[{" + nameof(LeftColumn) + "}] = [RightTableName].[{" + nameof(RightColumn) + "}]")]
    public class ColumnsEqual : LinkCriteria
    {
        /// <summary>
        /// Serialized as table, not leftTable.
        /// </summary>
        [XmlAttribute(AttributeName = "table")]
        public string LeftTableName { get; set; }

        [XmlAttribute(AttributeName = "leftColumn")]
        public string LeftColumn { get; set; }

        [XmlIgnore]
        public Column LeftDatabaseColumn { get; set; }

        [XmlAttribute(AttributeName = "rightTable")]
        public string RightTableName { get; set; }

        [XmlAttribute(AttributeName = "rightColumn")]
        public string RightColumn { get; set; }

        [XmlIgnore]
        public Column RightDatabaseColumn { get; set; }

        /// <summary>
        /// The hash uses the same columns as Equals, so equal criteria hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCodeGenerator.Generate(new[] { LeftColumn, RightColumn });
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
                return false;

            ColumnsEqual other = (ColumnsEqual)obj;

            // Table names are not compared, so Sales.Id = Calendar.Id equals Orders.Id = Dates.Id.
            return LeftColumn == other.LeftColumn &&
                   RightColumn == other.RightColumn;
        }

        public override void ResetNonPersistables(ICatalogProvider catalogProvider, object state)
        {
            // State must be a Relationship or null. Any other type throws, and null throws only
            // when a table name is blank.
            Relationship relationship = (Relationship)state;

            if (string.IsNullOrWhiteSpace(LeftTableName))
                LeftTableName = relationship.TableName;

            // Names that are already set are kept, so an explicit rightTable overrides the
            // relationship's foreign table.
            if (string.IsNullOrWhiteSpace(RightTableName))
                RightTableName = relationship.ForeignTableName;
        }

        public override object Clone()
        {
            // The shallow copy shares the strings; only the column objects are cloned.
            var cloned = (ColumnsEqual)MemberwiseClone();

            cloned.LeftDatabaseColumn = (Column)this.LeftDatabaseColumn?.Clone();
            cloned.RightDatabaseColumn = (Column)this.RightDatabaseColumn?.Clone();

            return cloned;
        }

    }
}
