/*
 * Describes a criterion that compares a table column to a literal string value, with the resolved
 * Column object kept out of the XML. Subclasses reuse it for the not-equal and parameter forms and
 * differ by type only.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Entities;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Utilities;

namespace QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria
{
    [XmlType(Namespace = "http://www.quasaria.uk/Catalog")]
    [DebuggerDisplay("[{" + nameof(TableName) + "}].[{" + nameof(Column) + "}] = {" + nameof(Value) + "}")]
    public class ColumnValue : LinkCriteria, IHasTableName
    {
        [XmlAttribute(AttributeName = "table")]
        public string TableName { get; set; }

        [XmlAttribute(AttributeName = "column")]
        public string Column { get; set; }

        [XmlIgnore]
        public Column DatabaseColumn { get; set; }

        [XmlAttribute(AttributeName = "value")]
        public string Value { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
                return false;

            ColumnValue other = (ColumnValue)obj;

            // TableName is not compared, so the same column and value on two tables count as
            // equal. The hash below uses the same two fields, so it stays consistent with Equals.
            return Column == other.Column &&
                   Value == other.Value;
        }

        public override int GetHashCode()
        {
            return HashCodeGenerator.Generate(new[] { Column, Value });
        }

        public override void ResetNonPersistables(ICatalogProvider catalogProvider, object state)
        {
            string tableName = null;

            if (String.IsNullOrWhiteSpace(TableName))
            {
                if (state is IHasTableName)
                    tableName = ((IHasTableName)state).TableName;

                // When the state is not an IHasTableName, a blank name becomes null.
                TableName = tableName;
            }
        }

        public override object Clone()
        {
            var cloned = (ColumnValue)MemberwiseClone();

            // Deep copy of the resolved column, so changes to one instance's column do not reach
            // the other.
            cloned.DatabaseColumn = (Column)this.DatabaseColumn?.Clone();

            return cloned;
        }
    }
}
