/*
 * Holds a column of an entity: its name, type, caption and size, plus how it is written into a
 * query. Query text comes from ToQuery, which subclasses override. Clone copies the owning entity
 * as well. JSON serialization works on fields, and two serialization callbacks carry the CLR type
 * across as a string.
 */
using System;
using System.Runtime.Serialization;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Utilities;
using Humanizer;
using Newtonsoft.Json;

namespace QuasaRia.Core.Data.Columns
{
    [JsonObject(MemberSerialization.Fields)]
    public class Column : IQueryableObject, ICloneable, IColumn
    {
        /// <summary>
        /// The owning entity is left out of JSON, so a deserialized column has no Table until
        /// UpdateTable or the setter gives it one.
        /// </summary>
        [JsonIgnore]
        private Entity entity;
        /// <summary>
        /// Holds DataSourceDataType's full name while the column is serialized, because the Type
        /// object itself is not written.
        /// </summary>
        [JsonProperty]
        private string dataTypeString;
        /// <summary>
        /// Holds an explicit caption; when it is blank, Caption derives one from ColumnName.
        /// </summary>
        [JsonProperty]
        private string captionOverride;

        public Entity Table
        {
            get => this.entity;
            // Rejects null, so a column built with a null table throws, and any code that clears
            // the table has to bypass this setter.
            set
            {
                Contract.RequiresNotNull(value, nameof(value));
                this.entity = value;
            }
        }

        [JsonProperty]
        public string ColumnName { get; set; }

        public Type DataSourceDataType { get; set; }

        [JsonProperty]
        public VariantType VariantType { get; set; }

        public string Caption
        {
            // Falls back to a title-cased humanized ColumnName; "OrderDate" becomes "Order Date".
            get
            {
                if (!string.IsNullOrWhiteSpace(captionOverride))
                {
                    return captionOverride;
                }

                return ColumnName.Humanize(LetterCasing.Title);
            }
            set => captionOverride = value;
        }

        [JsonProperty]
        public int MaxLength { get; set; }
        [JsonProperty]
        public bool Nullable { get; set; }


        public Column(Entity table, string columnName)
        {
            Table = table;
            ColumnName = columnName;
        }

        public Column()
        {
        }

        /// <summary>
        /// Hashes only Table and ColumnName, so two columns of the same table with the same name
        /// collide whatever their other settings.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCodeGenerator.Generate(new object[] { Table, ColumnName }, 1);
        }

        public override string ToString()
        {
            if (Table != null)
            {
                return $"{Table}.{ColumnName}";
            }
            // A column with no table renders as "?.Name".
            return $"?.{ColumnName}";
        }

        public virtual string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection)
        {
            return dataSource.DataSourceProperties.FormatColumnIdentifier(Table, ColumnName);
        }

        /// <summary>
        /// MemberwiseClone shares the entity, so a copy of it is taken to let the clone be
        /// retargeted on its own; the null check is needed because the Table setter rejects null.
        /// </summary>
        public virtual object Clone()
        {
            var clone = (Column) this.MemberwiseClone();
            if (Table != null)
            {
                clone.Table = (Entity)Table.Clone();
            }
            return clone;
        }

        public virtual void UpdateTable(Entity table)
        {
            Contract.RequiresNotNull(table, nameof(table));
            Table = table;
        }
        
        /// <summary>
        /// Runs before serialization; a null type leaves any earlier string in place.
        /// </summary>
        [OnSerializing]
        void OnSerializingMethod(StreamingContext context) 
        {
            if (DataSourceDataType != null)
            {
                this.dataTypeString = DataSourceDataType.FullName;
            }
        }	
        /// <summary>
        /// Type.GetType with a bare full name finds types in the core library or the calling
        /// assembly, and returns null for others; "System.Int32" resolves to int.
        /// </summary>
        [OnDeserialized]
        void OnDeserializedMethod(StreamingContext context) 
        {
            if (!string.IsNullOrWhiteSpace(dataTypeString))
            {
                DataSourceDataType = System.Type.GetType(dataTypeString);
            }
        }	

    }
}
