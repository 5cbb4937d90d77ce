using System;
using System.Runtime.Serialization;

namespace IO.Swagger.Model
{
    /// <summary>
    /// IceTablesetsQueryFieldDesignerRow: one selected column (table field or calculated field) of a BAQ subquery.
    /// </summary>
    [DataContract]
    public class IceTablesetsQueryFieldDesignerRow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IceTablesetsQueryFieldDesignerRow" /> class.
        /// Every argument is optional and stored as given.
        /// </summary>
        public IceTablesetsQueryFieldDesignerRow(string company = null, string queryID = null, Guid? subQueryID = null, string tableID = null, string fieldName = null, string dataType = null, string fieldFormat = null, string fieldLabel = null, int? seq = null, string alias = null, bool? isCalculated = null, string formula = null, string dBSchemaName = null, string dBTableName = null, string dBFieldName = null, bool? isGroupBy = null, string description = null, string externalSchemaName = null, string externalTableName = null, string externalFieldName = null, string likeDataFieldTableID = null, string likeDataFieldName = null, bool? isUpdatable = null, string updateTableID = null, string updateFieldName = null, bool? isKey = null, bool? isExternal = null, bool? hidden = null, bool? readOnly = null, bool? required = null, bool? zoneEnabled = null, int? dataTypeLength = null, int? dataTypeScale = null, bool? systemFlag = null, long? sysRevID = null, Guid? sysRowID = null, int? bitFlag = null, string rowMod = null)
        {
            this.Company = company;
            this.QueryID = queryID;
            this.SubQueryID = subQueryID;
            this.TableID = tableID;
            this.FieldName = fieldName;
            this.DataType = dataType;
            this.FieldFormat = fieldFormat;
            this.FieldLabel = fieldLabel;
            this.Seq = seq;
            this.Alias = alias;
            this.IsCalculated = isCalculated;
            this.Formula = formula;
            this.DBSchemaName = dBSchemaName;
            this.DBTableName = dBTableName;
            this.DBFieldName = dBFieldName;
            this.IsGroupBy = isGroupBy;
            this.Description = description;
            this.ExternalSchemaName = externalSchemaName;
            this.ExternalTableName = externalTableName;
            this.ExternalFieldName = externalFieldName;
            this.LikeDataFieldTableID = likeDataFieldTableID;
            this.LikeDataFieldName = likeDataFieldName;
            this.IsUpdatable = isUpdatable;
            this.UpdateTableID = updateTableID;
            this.UpdateFieldName = updateFieldName;
            this.IsKey = isKey;
            this.IsExternal = isExternal;
            this.Hidden = hidden;
            this.ReadOnly = readOnly;
            this.Required = required;
            this.ZoneEnabled = zoneEnabled;
            this.DataTypeLength = dataTypeLength;
            this.DataTypeScale = dataTypeScale;
            this.SystemFlag = systemFlag;
            this.SysRevID = sysRevID;
            this.SysRowID = sysRowID;
            this.BitFlag = bitFlag;
            this.RowMod = rowMod;
        }

        [DataMember(Name="Company", EmitDefaultValue=false)]
        public string Company { get; set; }

        [DataMember(Name="QueryID", EmitDefaultValue=false)]
        public string QueryID { get; set; }

        [DataMember(Name="SubQueryID", EmitDefaultValue=false)]
        public Guid? SubQueryID { get; set; }

        [DataMember(Name="TableID", EmitDefaultValue=false)]
        public string TableID { get; set; }

        [DataMember(Name="FieldName", EmitDefaultValue=false)]
        public string FieldName { get; set; }

        [DataMember(Name="DataType", EmitDefaultValue=false)]
        public string DataType { get; set; }

        [DataMember(Name="FieldFormat", EmitDefaultValue=false)]
        public string FieldFormat { get; set; }

        [DataMember(Name="FieldLabel", EmitDefaultValue=false)]
        public string FieldLabel { get; set; }

        [DataMember(Name="Seq", EmitDefaultValue=false)]
        public int? Seq { get; set; }

        [DataMember(Name="Alias", EmitDefaultValue=false)]
        public string Alias { get; set; }

        [DataMember(Name="IsCalculated", EmitDefaultValue=false)]
        public bool? IsCalculated { get; set; }

        [DataMember(Name="Formula", EmitDefaultValue=false)]
        public string Formula { get; set; }

        [DataMember(Name="DBSchemaName", EmitDefaultValue=false)]
        public string DBSchemaName { get; set; }

        [DataMember(Name="DBTableName", EmitDefaultValue=false)]
        public string DBTableName { get; set; }

        [DataMember(Name="DBFieldName", EmitDefaultValue=false)]
        public string DBFieldName { get; set; }

        [DataMember(Name="IsGroupBy", EmitDefaultValue=false)]
        public bool? IsGroupBy { get; set; }

        [DataMember(Name="Description", EmitDefaultValue=false)]
        public string Description { get; set; }

        [DataMember(Name="ExternalSchemaName", EmitDefaultValue=false)]
        public string ExternalSchemaName { get; set; }

        [DataMember(Name="ExternalTableName", EmitDefaultValue=false)]
        public string ExternalTableName { get; set; }

        [DataMember(Name="ExternalFieldName", EmitDefaultValue=false)]
        public string ExternalFieldName { get; set; }

        [DataMember(Name="LikeDataFieldTableID", EmitDefaultValue=false)]
        public string LikeDataFieldTableID { get; set; }

        [DataMember(Name="LikeDataFieldName", EmitDefaultValue=false)]
        public string LikeDataFieldName { get; set; }

        [DataMember(Name="IsUpdatable", EmitDefaultValue=false)]
        public bool? IsUpdatable { get; set; }

        [DataMember(Name="UpdateTableID", EmitDefaultValue=false)]
        public string UpdateTableID { get; set; }

        [DataMember(Name="UpdateFieldName", EmitDefaultValue=false)]
        public string UpdateFieldName { get; set; }

        [DataMember(Name="IsKey", EmitDefaultValue=false)]
        public bool? IsKey { get; set; }

        [DataMember(Name="IsExternal", EmitDefaultValue=false)]
        public bool? IsExternal { get; set; }

        [DataMember(Name="Hidden", EmitDefaultValue=false)]
        public bool? Hidden { get; set; }

        [DataMember(Name="ReadOnly", EmitDefaultValue=false)]
        public bool? ReadOnly { get; set; }

        [DataMember(Name="Required", EmitDefaultValue=false)]
        public bool? Required { get; set; }

        [DataMember(Name="ZoneEnabled", EmitDefaultValue=false)]
        public bool? ZoneEnabled { get; set; }

        [DataMember(Name="DataTypeLength", EmitDefaultValue=false)]
        public int? DataTypeLength { get; set; }

        [DataMember(Name="DataTypeScale", EmitDefaultValue=false)]
        public int? DataTypeScale { get; set; }

        [DataMember(Name="SystemFlag", EmitDefaultValue=false)]
        public bool? SystemFlag { get; set; }

        [DataMember(Name="SysRevID", EmitDefaultValue=false)]
        public long? SysRevID { get; set; }

        [DataMember(Name="SysRowID", EmitDefaultValue=false)]
        public Guid? SysRowID { get; set; }

        [DataMember(Name="BitFlag", EmitDefaultValue=false)]
        public int? BitFlag { get; set; }

        [DataMember(Name="RowMod", EmitDefaultValue=false)]
        public string RowMod { get; set; }
    }
}
