/*
 * Holds one row describing a table used in a query as a plain mutable data object exchanged as
 * JSON, with nineteen nullable properties filled through an all-optional constructor. Json.NET
 * follows the DataMember attributes, so ToJson names each property by its Name value and drops
 * null ones. ToString gives a readable multi-line dump, and Equals and GetHashCode both walk all
 * nineteen properties in the same order, keeping equal rows on equal hashes. The class shares
 * Company, QueryID and SubQueryID, with the same types, with the subquery row type, but neither
 * type refers to the other. Its IValidatableObject check yields no results.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace IO.Swagger.Model {
    /// <summary>
    /// IceTablesetsQueryTableDesignerRow
    /// </summary>
    [DataContract]
    public partial class IceTablesetsQueryTableDesignerRow : IEquatable<IceTablesetsQueryTableDesignerRow>, IValidatableObject {

        /// <summary>
        /// Initializes a new instance of the <see cref="IceTablesetsQueryTableDesignerRow" /> class.
        /// </summary>
        /// <param name="company">company.</param>
        /// <param name="queryID">queryID.</param>
        /// <param name="subQueryID">subQueryID.</param>
        /// <param name="tableID">tableID.</param>
        /// <param name="seq">seq.</param>
        /// <param name="dBSchemaName">dBSchemaName.</param>
        /// <param name="dBTableName">dBTableName.</param>
        /// <param name="tableType">tableType.</param>
        /// <param name="isSummaryTable">isSummaryTable.</param>
        /// <param name="isVisibleInDesigner">isVisibleInDesigner.</param>
        /// <param name="modifiers">modifiers.</param>
        /// <param name="systemFlag">systemFlag.</param>
        /// <param name="sysRevID">sysRevID.</param>
        /// <param name="sysRowID">sysRowID.</param>
        /// <param name="pivotFunction">pivotFunction.</param>
        /// <param name="pivotDataType">pivotDataType.</param>
        /// <param name="pivotFieldFormat">pivotFieldFormat.</param>
        /// <param name="bitFlag">bitFlag.</param>
        /// <param name="rowMod">rowMod.</param>
        public IceTablesetsQueryTableDesignerRow(string company = null, string queryID = null, Guid? subQueryID = null, string tableID = null, int? seq = null, string dBSchemaName = null, string dBTableName = null, string tableType = null, bool? isSummaryTable = null, bool? isVisibleInDesigner = null, string modifiers = null, bool? systemFlag = null, long? sysRevID = null, Guid? sysRowID = null, string pivotFunction = null, string pivotDataType = null, string pivotFieldFormat = null, int? bitFlag = null, string rowMod = null) {
            // All nineteen parameters default to null, so any subset can be passed by name and the
            // rest stay null. Each value is assigned through its public setter with no check, so
            // an empty TableID or a negative Seq is stored as given.
            Company = company;
            QueryID = queryID;
            // SubQueryID is a Guid? while TableID and QueryID are plain strings. A caller holding
            // a subquery row passes its SubQueryID value straight across with no conversion.
            SubQueryID = subQueryID;
            TableID = tableID;
            Seq = seq;
            // Schema and table name are stored as two separate strings. Nothing here joins, trims
            // or quotes them.
            DBSchemaName = dBSchemaName;
            DBTableName = dBTableName;
            TableType = tableType;
            IsSummaryTable = isSummaryTable;
            IsVisibleInDesigner = isVisibleInDesigner;
            // Modifiers is kept as one opaque string; this class neither splits nor parses it.
            Modifiers = modifiers;
            SystemFlag = systemFlag;
            SysRevID = sysRevID;
            SysRowID = sysRowID;
            PivotFunction = pivotFunction;
            PivotDataType = pivotDataType;
            PivotFieldFormat = pivotFieldFormat;
            // BitFlag is stored as the whole int; no bit is masked, tested or limited here.
            BitFlag = bitFlag;
            RowMod = rowMod;
        }
        
        /// <summary>
        /// Gets or Sets Company
        /// </summary>
        [DataMember(Name="Company", EmitDefaultValue=false)]
        public string Company { get; set; }

        /// <summary>
        /// Gets or Sets QueryID
        /// </summary>
        [DataMember(Name="QueryID", EmitDefaultValue=false)]
        public string QueryID { get; set; }

        /// <summary>
        /// Gets or Sets SubQueryID
        /// </summary>
        [DataMember(Name="SubQueryID", EmitDefaultValue=false)]
        public Guid? SubQueryID { get; set; }

        /// <summary>
        /// Gets or Sets TableID
        /// </summary>
        [DataMember(Name="TableID", EmitDefaultValue=false)]
        public string TableID { get; set; }

        /// <summary>
        /// Gets or Sets Seq
        /// </summary>
        [DataMember(Name="Seq", EmitDefaultValue=false)]
        public int? Seq { get; set; }

        /// <summary>
        /// Gets or Sets DBSchemaName
        /// </summary>
        [DataMember(Name="DBSchemaName", EmitDefaultValue=false)]
        public string DBSchemaName { get; set; }

        /// <summary>
        /// Gets or Sets DBTableName
        /// </summary>
        [DataMember(Name="DBTableName", EmitDefaultValue=false)]
        public string DBTableName { get; set; }

        /// <summary>
        /// Gets or Sets TableType
        /// </summary>
        [DataMember(Name="TableType", EmitDefaultValue=false)]
        public string TableType { get; set; }

        /// <summary>
        /// Gets or Sets IsSummaryTable
        /// </summary>
        [DataMember(Name="IsSummaryTable", EmitDefaultValue=false)]
        public bool? IsSummaryTable { get; set; }

        /// <summary>
        /// Gets or Sets IsVisibleInDesigner
        /// </summary>
        [DataMember(Name="IsVisibleInDesigner", EmitDefaultValue=false)]
        public bool? IsVisibleInDesigner { get; set; }

        /// <summary>
        /// Gets or Sets Modifiers
        /// </summary>
        [DataMember(Name="Modifiers", EmitDefaultValue=false)]
        public string Modifiers { get; set; }

        /// <summary>
        /// Gets or Sets SystemFlag
        /// </summary>
        [DataMember(Name="SystemFlag", EmitDefaultValue=false)]
        public bool? SystemFlag { get; set; }

        /// <summary>
        /// Gets or Sets SysRevID
        /// </summary>
        [DataMember(Name="SysRevID", EmitDefaultValue=false)]
        public long? SysRevID { get; set; }

        /// <summary>
        /// Gets or Sets SysRowID
        /// </summary>
        [DataMember(Name="SysRowID", EmitDefaultValue=false)]
        public Guid? SysRowID { get; set; }

        /// <summary>
        /// Gets or Sets PivotFunction
        /// </summary>
        [DataMember(Name="PivotFunction", EmitDefaultValue=false)]
        public string PivotFunction { get; set; }

        /// <summary>
        /// Gets or Sets PivotDataType
        /// </summary>
        [DataMember(Name="PivotDataType", EmitDefaultValue=false)]
        public string PivotDataType { get; set; }

        /// <summary>
        /// Gets or Sets PivotFieldFormat
        /// </summary>
        [DataMember(Name="PivotFieldFormat", EmitDefaultValue=false)]
        public string PivotFieldFormat { get; set; }

        /// <summary>
        /// Gets or Sets BitFlag
        /// </summary>
        [DataMember(Name="BitFlag", EmitDefaultValue=false)]
        public int? BitFlag { get; set; }

        /// <summary>
        /// Gets or Sets RowMod
        /// </summary>
        [DataMember(Name="RowMod", EmitDefaultValue=false)]
        public string RowMod { get; set; }

        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString() {
            // Writes a header line, then one line per property in declaration order, each made of
            // two spaces, the name, a colon and the value, then a closing brace. A null string and
            // an empty string print the same empty value, because StringBuilder.Append(object)
            // adds nothing for null.
            var sb = new StringBuilder();
            sb.Append("class IceTablesetsQueryTableDesignerRow {\n");
            sb.Append("  Company: ").Append(Company).Append("\n");
            sb.Append("  QueryID: ").Append(QueryID).Append("\n");
            sb.Append("  SubQueryID: ").Append(SubQueryID).Append("\n");
            sb.Append("  TableID: ").Append(TableID).Append("\n");
            sb.Append("  Seq: ").Append(Seq).Append("\n");
            sb.Append("  DBSchemaName: ").Append(DBSchemaName).Append("\n");
            sb.Append("  DBTableName: ").Append(DBTableName).Append("\n");
            sb.Append("  TableType: ").Append(TableType).Append("\n");
            // The three nullable bools print as True, False or nothing. That last case is the only
            // way this text shows a null flag, so an unset IsSummaryTable and an empty string
            // property look alike.
            sb.Append("  IsSummaryTable: ").Append(IsSummaryTable).Append("\n");
            sb.Append("  IsVisibleInDesigner: ").Append(IsVisibleInDesigner).Append("\n");
            sb.Append("  Modifiers: ").Append(Modifiers).Append("\n");
            sb.Append("  SystemFlag: ").Append(SystemFlag).Append("\n");
            sb.Append("  SysRevID: ").Append(SysRevID).Append("\n");
            // A set Guid prints in its hyphenated 36-character form, and a null one prints
            // nothing.
            sb.Append("  SysRowID: ").Append(SysRowID).Append("\n");
            sb.Append("  PivotFunction: ").Append(PivotFunction).Append("\n");
            sb.Append("  PivotDataType: ").Append(PivotDataType).Append("\n");
            sb.Append("  PivotFieldFormat: ").Append(PivotFieldFormat).Append("\n");
            sb.Append("  BitFlag: ").Append(BitFlag).Append("\n");
            sb.Append("  RowMod: ").Append(RowMod).Append("\n");
            // The text always ends with "}\n", using a bare \n rather than the platform line
            // ending.
            sb.Append("}\n");
            return sb.ToString();
        }
  
        /// <summary>
        /// Returns the JSON string presentation of the object
        /// </summary>
        /// <returns>JSON string presentation of the object</returns>
        public virtual string ToJson() {
            // Json.NET uses the DataMember Name values as JSON keys and, because EmitDefaultValue
            // is false, omits each null property. A row built with no arguments therefore
            // serializes to an empty object. The method is virtual, so a derived class may change
            // the output.
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        /// <summary>
        /// Returns true if objects are equal
        /// </summary>
        /// <param name="input">Object to be compared</param>
        /// <returns>Boolean</returns>
        public override bool Equals(object input) {
            // Anything that is not this type or a subclass, including null, becomes null through
            // the as cast, and the typed overload returns false for it.
            return this.Equals(input as IceTablesetsQueryTableDesignerRow);
        }

        /// <summary>
        /// Returns true if IceTablesetsQueryTableDesignerRow instances are equal
        /// </summary>
        /// <param name="input">Instance of IceTablesetsQueryTableDesignerRow to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(IceTablesetsQueryTableDesignerRow input) {
            // A null argument returns false before any property of input is read.
            if (input == null)
                return false;

            // Checks the nineteen properties in order and stops at the first mismatch. Each pair
            // counts as equal when == holds, which covers two nulls, equal strings and equal
            // nullable numbers, bools or Guids. It also counts as equal when the left value is set
            // and its Equals accepts the right one. String comparison is ordinal and
            // case-sensitive, so DBSchemaName "dbo" and "DBO" make the rows unequal. Null never
            // equals a set value: TableType null against "" is a mismatch.
            return 
                (
                    this.Company == input.Company ||
                    (this.Company != null &&
                    this.Company.Equals(input.Company))
                ) && 
                (
                    this.QueryID == input.QueryID ||
                    (this.QueryID != null &&
                    this.QueryID.Equals(input.QueryID))
                ) && 
                (
                    this.SubQueryID == input.SubQueryID ||
                    (this.SubQueryID != null &&
                    this.SubQueryID.Equals(input.SubQueryID))
                ) && 
                (
                    this.TableID == input.TableID ||
                    (this.TableID != null &&
                    this.TableID.Equals(input.TableID))
                ) && 
                (
                    this.Seq == input.Seq ||
                    (this.Seq != null &&
                    this.Seq.Equals(input.Seq))
                ) && 
                (
                    this.DBSchemaName == input.DBSchemaName ||
                    (this.DBSchemaName != null &&
                    this.DBSchemaName.Equals(input.DBSchemaName))
                ) && 
                (
                    this.DBTableName == input.DBTableName ||
                    (this.DBTableName != null &&
                    this.DBTableName.Equals(input.DBTableName))
                ) && 
                (
                    this.TableType == input.TableType ||
                    (this.TableType != null &&
                    this.TableType.Equals(input.TableType))
                ) && 
                (
                    this.IsSummaryTable == input.IsSummaryTable ||
                    (this.IsSummaryTable != null &&
                    this.IsSummaryTable.Equals(input.IsSummaryTable))
                ) && 
                (
                    this.IsVisibleInDesigner == input.IsVisibleInDesigner ||
                    (this.IsVisibleInDesigner != null &&
                    this.IsVisibleInDesigner.Equals(input.IsVisibleInDesigner))
                ) && 
                (
                    this.Modifiers == input.Modifiers ||
                    (this.Modifiers != null &&
                    this.Modifiers.Equals(input.Modifiers))
                ) && 
                (
                    this.SystemFlag == input.SystemFlag ||
                    (this.SystemFlag != null &&
                    this.SystemFlag.Equals(input.SystemFlag))
                ) && 
                (
                    this.SysRevID == input.SysRevID ||
                    (this.SysRevID != null &&
                    this.SysRevID.Equals(input.SysRevID))
                ) && 
                (
                    this.SysRowID == input.SysRowID ||
                    (this.SysRowID != null &&
                    this.SysRowID.Equals(input.SysRowID))
                ) && 
                (
                    this.PivotFunction == input.PivotFunction ||
                    (this.PivotFunction != null &&
                    this.PivotFunction.Equals(input.PivotFunction))
                ) && 
                (
                    this.PivotDataType == input.PivotDataType ||
                    (this.PivotDataType != null &&
                    this.PivotDataType.Equals(input.PivotDataType))
                ) && 
                (
                    this.PivotFieldFormat == input.PivotFieldFormat ||
                    (this.PivotFieldFormat != null &&
                    this.PivotFieldFormat.Equals(input.PivotFieldFormat))
                ) && 
                (
                    this.BitFlag == input.BitFlag ||
                    (this.BitFlag != null &&
                    this.BitFlag.Equals(input.BitFlag))
                ) && 
                (
                    this.RowMod == input.RowMod ||
                    (this.RowMod != null &&
                    this.RowMod.Equals(input.RowMod))
                );
        }

        /// <summary>
        /// Gets the hash code
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode() {
            // Unchecked keeps the wrapping in place even where the build turns on checked
            // arithmetic, so no OverflowException can come from the steps below.
            unchecked // Overflow is fine, just wrap
            {
                // Seeds with 41. Each set property then multiplies the running value by 59 and
                // adds its own hash, in the same order as Equals. With only Seq = 3 set, the
                // result is 41 * 59 + 3 = 2422; with everything null it stays 41.
                int hashCode = 41;
                // A null property is skipped entirely rather than counted as zero. Rows that
                // differ only in which single property holds the same value can therefore share a
                // hash, and Equals separates them.
                if (this.Company != null)
                    hashCode = hashCode * 59 + this.Company.GetHashCode();
                if (this.QueryID != null)
                    hashCode = hashCode * 59 + this.QueryID.GetHashCode();
                if (this.SubQueryID != null)
                    hashCode = hashCode * 59 + this.SubQueryID.GetHashCode();
                if (this.TableID != null)
                    hashCode = hashCode * 59 + this.TableID.GetHashCode();
                if (this.Seq != null)
                    hashCode = hashCode * 59 + this.Seq.GetHashCode();
                if (this.DBSchemaName != null)
                    hashCode = hashCode * 59 + this.DBSchemaName.GetHashCode();
                if (this.DBTableName != null)
                    hashCode = hashCode * 59 + this.DBTableName.GetHashCode();
                if (this.TableType != null)
                    hashCode = hashCode * 59 + this.TableType.GetHashCode();
                // A set bool contributes 1 for true and 0 for false. A false IsSummaryTable still
                // shifts the result through the multiply by 59, while a null one leaves it
                // unchanged.
                if (this.IsSummaryTable != null)
                    hashCode = hashCode * 59 + this.IsSummaryTable.GetHashCode();
                if (this.IsVisibleInDesigner != null)
                    hashCode = hashCode * 59 + this.IsVisibleInDesigner.GetHashCode();
                if (this.Modifiers != null)
                    hashCode = hashCode * 59 + this.Modifiers.GetHashCode();
                if (this.SystemFlag != null)
                    hashCode = hashCode * 59 + this.SystemFlag.GetHashCode();
                // A long hashes as its low 32 bits XORed with its high 32 bits, so a small
                // non-negative SysRevID such as 5 adds 5.
                if (this.SysRevID != null)
                    hashCode = hashCode * 59 + this.SysRevID.GetHashCode();
                if (this.SysRowID != null)
                    hashCode = hashCode * 59 + this.SysRowID.GetHashCode();
                if (this.PivotFunction != null)
                    hashCode = hashCode * 59 + this.PivotFunction.GetHashCode();
                if (this.PivotDataType != null)
                    hashCode = hashCode * 59 + this.PivotDataType.GetHashCode();
                if (this.PivotFieldFormat != null)
                    hashCode = hashCode * 59 + this.PivotFieldFormat.GetHashCode();
                if (this.BitFlag != null)
                    hashCode = hashCode * 59 + this.BitFlag.GetHashCode();
                if (this.RowMod != null)
                    hashCode = hashCode * 59 + this.RowMod.GetHashCode();
                // The hash depends on every settable property. Changing any of them after the row
                // is stored in a HashSet or used as a Dictionary key changes this value, and the
                // row can no longer be found there.
                return hashCode;
            }
        }

        /// <summary>
        /// To validate all properties of the instance
        /// </summary>
        /// <param name="validationContext">Validation context</param>
        /// <returns>Validation Result</returns>
        IEnumerable<System.ComponentModel.DataAnnotations.ValidationResult> IValidatableObject.Validate(ValidationContext validationContext) {
            // This explicit interface method is reached only through an IValidatableObject
            // reference, such as the one Validator.TryValidateObject uses. Because of yield break
            // it returns an empty sequence, so no set of property values, all-null included,
            // produces an error from it.
            yield break;
        }
    }

}
