/*
 * Represents one row of twenty-five optional fields as a data contract: every property is a
 * nullable, settable value where null means not supplied, and the constructor only copies its
 * arguments. Equals, GetHashCode and ToString all walk the same fields in declaration order. A new
 * property must therefore be added to the constructor, ToString, Equals and GetHashCode together,
 * or two rows differing only in it would compare equal. ToJson serializes through Newtonsoft, and
 * the IValidatableObject implementation accepts every instance.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// IceTablesetsQueryWhereItemDesignerRow
    /// </summary>
    [DataContract]
    public class IceTablesetsQueryWhereItemDesignerRow : IEquatable<IceTablesetsQueryWhereItemDesignerRow>, IValidatableObject
    { 
        /// <summary>
        /// Initializes a new instance of the <see cref="IceTablesetsQueryWhereItemDesignerRow" /> class.
        /// </summary>
        /// <param name="company">Company.</param>
        /// <param name="queryID">QueryID.</param>
        /// <param name="subQueryID">SubQueryID.</param>
        /// <param name="tableID">TableID.</param>
        /// <param name="criteriaID">CriteriaID.</param>
        /// <param name="seq">Seq.</param>
        /// <param name="fieldName">FieldName.</param>
        /// <param name="dataType">DataType.</param>
        /// <param name="compOp">CompOp.</param>
        /// <param name="andOr">AndOr.</param>
        /// <param name="neg">Neg.</param>
        /// <param name="leftP">LeftP.</param>
        /// <param name="rightP">RightP.</param>
        /// <param name="isConst">IsConst.</param>
        /// <param name="criteriaType">CriteriaType.</param>
        /// <param name="useHaving">UseHaving.</param>
        /// <param name="toTableID">ToTableID.</param>
        /// <param name="toFieldName">ToFieldName.</param>
        /// <param name="toDataType">ToDataType.</param>
        /// <param name="rValue">RValue.</param>
        /// <param name="extSecurity">ExtSecurity.</param>
        /// <param name="sysRevID">SysRevID.</param>
        /// <param name="sysRowID">SysRowID.</param>
        /// <param name="bitFlag">BitFlag.</param>
        /// <param name="rowMod">RowMod.</param>
        public IceTablesetsQueryWhereItemDesignerRow(string company = null, string queryID = null, Guid? subQueryID = null, string tableID = null, Guid? criteriaID = null, int? seq = null, string fieldName = null, string dataType = null, string compOp = null, string andOr = null, bool? neg = null, string leftP = null, string rightP = null, bool? isConst = null, int? criteriaType = null, bool? useHaving = null, string toTableID = null, string toFieldName = null, string toDataType = null, string rValue = null, bool? extSecurity = null, long? sysRevID = null, Guid? sysRowID = null, int? bitFlag = null, string rowMod = null)
        {
            // Every parameter defaults to null, so a parameterless call builds a row with nothing
            // set; because each DataMember has EmitDefaultValue=false, ToJson then writes an empty
            // object.
            this.Company = company;
            // Strings are stored as passed: an empty string stays distinct from null, so a row
            // with QueryID "" does not equal one with QueryID null and also hashes differently.
            this.QueryID = queryID;
            // For the Guid? fields, Guid.Empty counts as a supplied value, not as null: it is
            // serialized and takes part in Equals and GetHashCode like any other Guid.
            this.SubQueryID = subQueryID;
            this.TableID = tableID;
            // CriteriaID, like the other Guid? members, is not generated here: a row built without
            // it keeps null until a caller sets it.
            this.CriteriaID = criteriaID;
            // Seq 0 is a real value of int?, so it is still written to JSON and compared; only
            // null is treated as the default and left out.
            this.Seq = seq;
            // Field and table names are taken as plain text; nothing here checks them against a
            // schema or against DataType.
            this.FieldName = fieldName;
            this.DataType = dataType;
            // CompOp and AndOr are free strings; the class does not restrict them to particular
            // operators or keywords.
            this.CompOp = compOp;
            this.AndOr = andOr;
            // Neg, IsConst, UseHaving and ExtSecurity are three-state: false is written and
            // compared as a value, distinct from null, which means unset.
            this.Neg = neg;
            // LeftP and RightP are strings, not counts or booleans; whatever text is given is
            // stored, serialized and compared as is.
            this.LeftP = leftP;
            this.RightP = rightP;
            this.IsConst = isConst;
            // Any int is accepted for CriteriaType; this class checks no range and attaches no
            // meaning to the number.
            this.CriteriaType = criteriaType;
            this.UseHaving = useHaving;
            this.ToTableID = toTableID;
            this.ToFieldName = toFieldName;
            this.ToDataType = toDataType;
            // RValue is kept verbatim with no trimming or parsing against DataType or ToDataType;
            // comparison later is ordinal and case-sensitive, so "A" and "a" differ.
            this.RValue = rValue;
            this.ExtSecurity = extSecurity;
            // SysRevID is a long?, so values beyond the int range are held without loss and
            // compared exactly.
            this.SysRevID = sysRevID;
            // SysRowID is an ordinary member here: Equals still compares all twenty-five fields,
            // so two rows with the same SysRowID but any other difference are unequal.
            this.SysRowID = sysRowID;
            // BitFlag is held as a whole int; no individual bits are read or set by this class.
            this.BitFlag = bitFlag;
            // RowMod is free text; nothing in this class limits it to a fixed set of values.
            this.RowMod = rowMod;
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
        /// Gets or Sets CriteriaID
        /// </summary>
        [DataMember(Name="CriteriaID", EmitDefaultValue=false)]
        public Guid? CriteriaID { get; set; }

        /// <summary>
        /// Gets or Sets Seq
        /// </summary>
        [DataMember(Name="Seq", EmitDefaultValue=false)]
        public int? Seq { get; set; }

        /// <summary>
        /// Gets or Sets FieldName
        /// </summary>
        [DataMember(Name="FieldName", EmitDefaultValue=false)]
        public string FieldName { get; set; }

        /// <summary>
        /// Gets or Sets DataType
        /// </summary>
        [DataMember(Name="DataType", EmitDefaultValue=false)]
        public string DataType { get; set; }

        /// <summary>
        /// Gets or Sets CompOp
        /// </summary>
        [DataMember(Name="CompOp", EmitDefaultValue=false)]
        public string CompOp { get; set; }

        /// <summary>
        /// Gets or Sets AndOr
        /// </summary>
        [DataMember(Name="AndOr", EmitDefaultValue=false)]
        public string AndOr { get; set; }

        /// <summary>
        /// Gets or Sets Neg
        /// </summary>
        [DataMember(Name="Neg", EmitDefaultValue=false)]
        public bool? Neg { get; set; }

        /// <summary>
        /// Gets or Sets LeftP
        /// </summary>
        [DataMember(Name="LeftP", EmitDefaultValue=false)]
        public string LeftP { get; set; }

        /// <summary>
        /// Gets or Sets RightP
        /// </summary>
        [DataMember(Name="RightP", EmitDefaultValue=false)]
        public string RightP { get; set; }

        /// <summary>
        /// Gets or Sets IsConst
        /// </summary>
        [DataMember(Name="IsConst", EmitDefaultValue=false)]
        public bool? IsConst { get; set; }

        /// <summary>
        /// Gets or Sets CriteriaType
        /// </summary>
        [DataMember(Name="CriteriaType", EmitDefaultValue=false)]
        public int? CriteriaType { get; set; }

        /// <summary>
        /// Gets or Sets UseHaving
        /// </summary>
        [DataMember(Name="UseHaving", EmitDefaultValue=false)]
        public bool? UseHaving { get; set; }

        /// <summary>
        /// Gets or Sets ToTableID
        /// </summary>
        [DataMember(Name="ToTableID", EmitDefaultValue=false)]
        public string ToTableID { get; set; }

        /// <summary>
        /// Gets or Sets ToFieldName
        /// </summary>
        [DataMember(Name="ToFieldName", EmitDefaultValue=false)]
        public string ToFieldName { get; set; }

        /// <summary>
        /// Gets or Sets ToDataType
        /// </summary>
        [DataMember(Name="ToDataType", EmitDefaultValue=false)]
        public string ToDataType { get; set; }

        /// <summary>
        /// Gets or Sets RValue
        /// </summary>
        [DataMember(Name="RValue", EmitDefaultValue=false)]
        public string RValue { get; set; }

        /// <summary>
        /// Gets or Sets ExtSecurity
        /// </summary>
        [DataMember(Name="ExtSecurity", EmitDefaultValue=false)]
        public bool? ExtSecurity { get; set; }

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
        /// <returns></returns>
        public override string ToString()
        {
            // Builds a multi-line dump with "\n" literals rather than Environment.NewLine, so the
            // text uses LF line endings on every platform.
            var sb = new StringBuilder();
            sb.Append("class IceTablesetsQueryWhereItemDesignerRow {\n");
            // Appending a null string adds nothing, so a null Company prints as "  Company: "
            // exactly like an empty string, even though Equals tells the two apart.
            sb.Append("  Company: ").Append(Company).Append("\n");
            sb.Append("  QueryID: ").Append(QueryID).Append("\n");
            // Nullable values go through Append(object): null adds nothing and a Guid prints in
            // its default hyphenated 36-character form.
            sb.Append("  SubQueryID: ").Append(SubQueryID).Append("\n");
            sb.Append("  TableID: ").Append(TableID).Append("\n");
            sb.Append("  CriteriaID: ").Append(CriteriaID).Append("\n");
            // For example Seq = 3 gives the line "  Seq: 3", and a null Seq gives "  Seq: ".
            sb.Append("  Seq: ").Append(Seq).Append("\n");
            sb.Append("  FieldName: ").Append(FieldName).Append("\n");
            sb.Append("  DataType: ").Append(DataType).Append("\n");
            sb.Append("  CompOp: ").Append(CompOp).Append("\n");
            sb.Append("  AndOr: ").Append(AndOr).Append("\n");
            // A bool? prints as True or False, capitalised, and as nothing when null.
            sb.Append("  Neg: ").Append(Neg).Append("\n");
            sb.Append("  LeftP: ").Append(LeftP).Append("\n");
            sb.Append("  RightP: ").Append(RightP).Append("\n");
            sb.Append("  IsConst: ").Append(IsConst).Append("\n");
            sb.Append("  CriteriaType: ").Append(CriteriaType).Append("\n");
            sb.Append("  UseHaving: ").Append(UseHaving).Append("\n");
            sb.Append("  ToTableID: ").Append(ToTableID).Append("\n");
            sb.Append("  ToFieldName: ").Append(ToFieldName).Append("\n");
            sb.Append("  ToDataType: ").Append(ToDataType).Append("\n");
            sb.Append("  RValue: ").Append(RValue).Append("\n");
            sb.Append("  ExtSecurity: ").Append(ExtSecurity).Append("\n");
            sb.Append("  SysRevID: ").Append(SysRevID).Append("\n");
            sb.Append("  SysRowID: ").Append(SysRowID).Append("\n");
            sb.Append("  BitFlag: ").Append(BitFlag).Append("\n");
            sb.Append("  RowMod: ").Append(RowMod).Append("\n");
            sb.Append("}\n");
            // Every field appears in the output, set or not, in the same order as the constructor.
            return sb.ToString();
        }
  
        /// <summary>
        /// Returns the JSON string presentation of the object
        /// </summary>
        /// <returns>JSON string presentation of the object</returns>
        public virtual string ToJson()
        {
            // Newtonsoft honours the DataContract and DataMember attributes, so only the marked
            // properties are written, under their Name values, and EmitDefaultValue=false drops
            // the null ones; the output is indented. The method is virtual so a subclass can
            // change the format.
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        /// <summary>
        /// Returns true if objects are equal
        /// </summary>
        /// <param name="input">Object to be compared</param>
        /// <returns>Boolean</returns>
        public override bool Equals(object input)
        {
            // The as cast turns any object that is not this type or a subclass into null, which
            // the typed overload answers with false; a subclass instance with equal fields
            // therefore compares equal.
            return this.Equals(input as IceTablesetsQueryWhereItemDesignerRow);
        }

        /// <summary>
        /// Returns true if IceTablesetsQueryWhereItemDesignerRow instances are equal
        /// </summary>
        /// <param name="input">Instance of IceTablesetsQueryWhereItemDesignerRow to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(IceTablesetsQueryWhereItemDesignerRow input)
        {
            // A null argument is never equal; there is no shortcut for the same reference, so
            // comparing a row with itself still checks every field.
            if (input == null)
                return false;

            // Each clause matches when both sides are null or both hold equal values; string
            // fields use ordinal, case-sensitive comparison. The && chain stops at the first
            // mismatching field, so the order of clauses affects only speed, not the result.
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
                    this.CriteriaID == input.CriteriaID ||
                    (this.CriteriaID != null &&
                    this.CriteriaID.Equals(input.CriteriaID))
                ) && 
                (
                    this.Seq == input.Seq ||
                    (this.Seq != null &&
                    this.Seq.Equals(input.Seq))
                ) && 
                (
                    this.FieldName == input.FieldName ||
                    (this.FieldName != null &&
                    this.FieldName.Equals(input.FieldName))
                ) && 
                (
                    this.DataType == input.DataType ||
                    (this.DataType != null &&
                    this.DataType.Equals(input.DataType))
                ) && 
                (
                    this.CompOp == input.CompOp ||
                    (this.CompOp != null &&
                    this.CompOp.Equals(input.CompOp))
                ) && 
                (
                    this.AndOr == input.AndOr ||
                    (this.AndOr != null &&
                    this.AndOr.Equals(input.AndOr))
                ) && 
                (
                    this.Neg == input.Neg ||
                    (this.Neg != null &&
                    this.Neg.Equals(input.Neg))
                ) && 
                (
                    this.LeftP == input.LeftP ||
                    (this.LeftP != null &&
                    this.LeftP.Equals(input.LeftP))
                ) && 
                (
                    this.RightP == input.RightP ||
                    (this.RightP != null &&
                    this.RightP.Equals(input.RightP))
                ) && 
                (
                    this.IsConst == input.IsConst ||
                    (this.IsConst != null &&
                    this.IsConst.Equals(input.IsConst))
                ) && 
                (
                    this.CriteriaType == input.CriteriaType ||
                    (this.CriteriaType != null &&
                    this.CriteriaType.Equals(input.CriteriaType))
                ) && 
                (
                    this.UseHaving == input.UseHaving ||
                    (this.UseHaving != null &&
                    this.UseHaving.Equals(input.UseHaving))
                ) && 
                (
                    this.ToTableID == input.ToTableID ||
                    (this.ToTableID != null &&
                    this.ToTableID.Equals(input.ToTableID))
                ) && 
                (
                    this.ToFieldName == input.ToFieldName ||
                    (this.ToFieldName != null &&
                    this.ToFieldName.Equals(input.ToFieldName))
                ) && 
                (
                    this.ToDataType == input.ToDataType ||
                    (this.ToDataType != null &&
                    this.ToDataType.Equals(input.ToDataType))
                ) && 
                (
                    this.RValue == input.RValue ||
                    (this.RValue != null &&
                    this.RValue.Equals(input.RValue))
                ) && 
                (
                    this.ExtSecurity == input.ExtSecurity ||
                    (this.ExtSecurity != null &&
                    this.ExtSecurity.Equals(input.ExtSecurity))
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
        public override int GetHashCode()
        {
            // The result depends only on the non-null fields and their order, so it stays
            // consistent with Equals: rows that compare equal always produce the same hash.
            unchecked // Overflow is fine, just wrap
            {
                // Seed 41 and multiplier 59 mix each field in turn; with only Seq = 3 set the
                // result is 41 * 59 + 3 = 2422, because int.GetHashCode returns the value itself.
                int hashCode = 41;
                // A null field is skipped entirely, with no multiplication, so a row with only
                // Company = "x" and one with only QueryID = "x" hash alike; Equals still separates
                // them.
                if (this.Company != null)
                    hashCode = hashCode * 59 + this.Company.GetHashCode();
                if (this.QueryID != null)
                    hashCode = hashCode * 59 + this.QueryID.GetHashCode();
                // The explicit null check keeps unset nullable fields out of the mix, though
                // Nullable<T>.GetHashCode would return 0 for them.
                if (this.SubQueryID != null)
                    hashCode = hashCode * 59 + this.SubQueryID.GetHashCode();
                if (this.TableID != null)
                    hashCode = hashCode * 59 + this.TableID.GetHashCode();
                if (this.CriteriaID != null)
                    hashCode = hashCode * 59 + this.CriteriaID.GetHashCode();
                if (this.Seq != null)
                    hashCode = hashCode * 59 + this.Seq.GetHashCode();
                // Field order matters: swapping different values between FieldName and DataType
                // usually changes the hash, because each earlier field is multiplied by 59 once
                // more.
                if (this.FieldName != null)
                    hashCode = hashCode * 59 + this.FieldName.GetHashCode();
                if (this.DataType != null)
                    hashCode = hashCode * 59 + this.DataType.GetHashCode();
                if (this.CompOp != null)
                    hashCode = hashCode * 59 + this.CompOp.GetHashCode();
                if (this.AndOr != null)
                    hashCode = hashCode * 59 + this.AndOr.GetHashCode();
                // Continuing the earlier example, if Seq = 3 and Neg = true are the only fields
                // set, the value is 2422 * 59 + 1 = 142899, since true hashes to 1.
                if (this.Neg != null)
                    hashCode = hashCode * 59 + this.Neg.GetHashCode();
                if (this.LeftP != null)
                    hashCode = hashCode * 59 + this.LeftP.GetHashCode();
                if (this.RightP != null)
                    hashCode = hashCode * 59 + this.RightP.GetHashCode();
                if (this.IsConst != null)
                    hashCode = hashCode * 59 + this.IsConst.GetHashCode();
                if (this.CriteriaType != null)
                    hashCode = hashCode * 59 + this.CriteriaType.GetHashCode();
                if (this.UseHaving != null)
                    hashCode = hashCode * 59 + this.UseHaving.GetHashCode();
                if (this.ToTableID != null)
                    hashCode = hashCode * 59 + this.ToTableID.GetHashCode();
                if (this.ToFieldName != null)
                    hashCode = hashCode * 59 + this.ToFieldName.GetHashCode();
                if (this.ToDataType != null)
                    hashCode = hashCode * 59 + this.ToDataType.GetHashCode();
                // String hash codes are not guaranteed to stay the same between runs, so this
                // value fits in-memory dictionaries and sets, not storage.
                if (this.RValue != null)
                    hashCode = hashCode * 59 + this.RValue.GetHashCode();
                if (this.ExtSecurity != null)
                    hashCode = hashCode * 59 + this.ExtSecurity.GetHashCode();
                // long.GetHashCode folds the upper and lower 32 bits together, so the full
                // SysRevID value affects the hash.
                if (this.SysRevID != null)
                    hashCode = hashCode * 59 + this.SysRevID.GetHashCode();
                if (this.SysRowID != null)
                    hashCode = hashCode * 59 + this.SysRowID.GetHashCode();
                if (this.BitFlag != null)
                    hashCode = hashCode * 59 + this.BitFlag.GetHashCode();
                if (this.RowMod != null)
                    hashCode = hashCode * 59 + this.RowMod.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// To validate all properties of the instance
        /// </summary>
        /// <param name="validationContext">Validation context</param>
        /// <returns>Validation Result</returns>
        IEnumerable<ValidationResult> IValidatableObject.Validate(ValidationContext validationContext)
        {
            // Yields no results, so DataAnnotations validation of this type always reports it
            // valid; as an explicit interface implementation it is reachable only through
            // IValidatableObject.
            yield break;
        }
    }

}
