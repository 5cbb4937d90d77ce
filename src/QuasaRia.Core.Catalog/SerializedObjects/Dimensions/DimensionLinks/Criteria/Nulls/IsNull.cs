/*
 * Describes a criterion that a table column is null, named by table and column in XML, with the
 * resolved Column object set elsewhere. Equality and hashing use both names. ResetNonPersistables
 * defaults a blank table name from an IHasTableName state.
 */
using System.Diagnostics;
using System.Xml.Serialization;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Entities;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Utilities;

namespace QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria.Nulls
{
    [XmlType(Namespace = "http://www.quasaria.uk/Catalog")]
    [DebuggerDisplay("[{" + nameof(TableName) + "}].[{" + nameof(ColumnName) + "}] Is Null")]
    public class IsNull : LinkCriteria, IHasTableName
    {
        [XmlAttribute(AttributeName = "table")]
        public string TableName { get; set; }

        [XmlAttribute(AttributeName = "column")]
        public string ColumnName { get; set; }

        [XmlIgnore]
        public Column Column { get; set; }

        public override bool Equals(object obj)
        {
            // The exact type test stops an IsNotNull from equalling an IsNull with the same names.
            if (obj == null || GetType() != obj.GetType())
                return false;

            IsNull other = (IsNull)obj;

            return TableName == other.TableName && ColumnName == other.ColumnName;
        }

        public override int GetHashCode()
        {
            return HashCodeGenerator.Generate(new[] { TableName, ColumnName });
        }

        public override void ResetNonPersistables(ICatalogProvider catalogProvider, object state)
        {
            string tableName = null;

            if (string.IsNullOrWhiteSpace(TableName))
            {
                if (state is IHasTableName schemaState)
                    tableName = schemaState.TableName;

                // Runs whenever the name was blank, so when the state lacks IHasTableName the name
                // becomes null.
                TableName = tableName;
            }
        }

        public override object Clone()
        {
            // Shallow copy: the clone and the original share one Column.
            return (IsNull) this.MemberwiseClone();
        }
    }
}
