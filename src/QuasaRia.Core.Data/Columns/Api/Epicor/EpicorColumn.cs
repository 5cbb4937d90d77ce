/*
 * Describes a column of an Epicor entity that adds a user-defined flag, and can take its metadata
 * from any existing Column.
 */
using System;
using System.Xml.Serialization;
using QuasaRia.Core.Data.Entities;
using Newtonsoft.Json;

namespace QuasaRia.Core.Data.Columns.Api.Epicor
{
    [JsonObject(MemberSerialization.Fields)]
    public class EpicorColumn : Column
    {
        public EpicorColumn()
        {
            
        }
        public EpicorColumn(Entity table, string columnName) : base(table, columnName)
        {
        }

        [JsonProperty] public bool IsUserDefined { get; set; }

        /// <summary>
        /// Copies table, name, type, caption, length and nullability, clears IsUserDefined and
        /// returns this so the call can be chained. The Table setter rejects null, so baseColumn
        /// must already have a table. Because Caption returns a humanized name when there is no
        /// override, that generated text becomes this column's override.
        /// </summary>
        public EpicorColumn CopyFrom(Column baseColumn)
        {
            this.Table = baseColumn.Table;
            this.ColumnName = baseColumn.ColumnName;
            this.DataSourceDataType = baseColumn.DataSourceDataType;
            this.VariantType = baseColumn.VariantType;
            this.Caption = baseColumn.Caption;
            this.MaxLength = baseColumn.MaxLength;
            this.Nullable = baseColumn.Nullable;
            this.IsUserDefined = false;
            return this;
        }

    }
}
