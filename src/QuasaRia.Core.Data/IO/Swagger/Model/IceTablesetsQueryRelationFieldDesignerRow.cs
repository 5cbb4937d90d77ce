/*
 * Holds one row of twenty nullable values (strings, Guids, ints, a long and bools) and moves it
 * between JSON and .NET objects. The constructor takes every value as an optional argument, so a
 * caller can fill any subset and leave the rest null, and the properties stay publicly settable
 * afterwards. Newtonsoft.Json follows the DataContract and DataMember attributes, so ToJson writes
 * each property under its DataMember name and leaves out the null ones. Equals and GetHashCode
 * both walk all twenty properties in the same order, so equal rows always get equal hashes, and
 * Validate accepts every row.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
namespace IO.Swagger.Model
{
    /// <summary>
    /// Rows compare by value, not by reference: two separate instances with the same twenty values
    /// are equal and hash alike, so they collapse to one entry in a HashSet or as a Dictionary key.
    /// Every property has a public setter and feeds the hash, so the hash changes whenever a
    /// property does; set the values before using a row as such a key.
    /// </summary>
    [DataContract]
    public class IceTablesetsQueryRelationFieldDesignerRow :  IEquatable<IceTablesetsQueryRelationFieldDesignerRow>, IValidatableObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IceTablesetsQueryRelationFieldDesignerRow" /> class.
        /// </summary>
        /// <param name="company">Company.</param>
        /// <param name="queryID">QueryID.</param>
        /// <param name="subQueryID">SubQueryID.</param>
        /// <param name="relationID">RelationID.</param>
        /// <param name="seq">Seq.</param>
        /// <param name="parentFieldName">ParentFieldName.</param>
        /// <param name="parentFieldDataType">ParentFieldDataType.</param>
        /// <param name="parentFieldIsExpr">ParentFieldIsExpr.</param>
        /// <param name="childFieldName">ChildFieldName.</param>
        /// <param name="childFieldDataType">ChildFieldDataType.</param>
        /// <param name="childFieldIsExpr">ChildFieldIsExpr.</param>
        /// <param name="andOr">AndOr.</param>
        /// <param name="neg">Neg.</param>
        /// <param name="leftP">LeftP.</param>
        /// <param name="rightP">RightP.</param>
        /// <param name="compOp">CompOp.</param>
        /// <param name="sysRevID">SysRevID.</param>
        /// <param name="sysRowID">SysRowID.</param>
        /// <param name="bitFlag">BitFlag.</param>
        /// <param name="rowMod">RowMod.</param>
        public IceTablesetsQueryRelationFieldDesignerRow(string company = null, string queryID = null, Guid? subQueryID = null, Guid? relationID = null, int? seq = null, string parentFieldName = null, string parentFieldDataType = null, bool? parentFieldIsExpr = null, string childFieldName = null, string childFieldDataType = null, bool? childFieldIsExpr = null, string andOr = null, bool? neg = null, string leftP = null, string rightP = null, string compOp = null, long? sysRevID = null, Guid? sysRowID = null, int? bitFlag = null, string rowMod = null)
        {
            // Each argument is copied to its property as given, with no checks or conversion. An
            // omitted argument leaves the property null, and null properties are the ones ToJson
            // omits and GetHashCode skips. For example, new
            // IceTablesetsQueryRelationFieldDesignerRow(seq: 3) yields a row whose only non-null
            // value is Seq.
            this.Company = company;
            this.QueryID = queryID;
            this.SubQueryID = subQueryID;
            this.RelationID = relationID;
            this.Seq = seq;
            this.ParentFieldName = parentFieldName;
            this.ParentFieldDataType = parentFieldDataType;
            this.ParentFieldIsExpr = parentFieldIsExpr;
            this.ChildFieldName = childFieldName;
            this.ChildFieldDataType = childFieldDataType;
            this.ChildFieldIsExpr = childFieldIsExpr;
            this.AndOr = andOr;
            this.Neg = neg;
            this.LeftP = leftP;
            this.RightP = rightP;
            this.CompOp = compOp;
            this.SysRevID = sysRevID;
            this.SysRowID = sysRowID;
            this.BitFlag = bitFlag;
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
        /// Gets or Sets RelationID
        /// </summary>
        [DataMember(Name="RelationID", EmitDefaultValue=false)]
        public Guid? RelationID { get; set; }

        /// <summary>
        /// Gets or Sets Seq
        /// </summary>
        [DataMember(Name="Seq", EmitDefaultValue=false)]
        public int? Seq { get; set; }

        /// <summary>
        /// Gets or Sets ParentFieldName
        /// </summary>
        [DataMember(Name="ParentFieldName", EmitDefaultValue=false)]
        public string ParentFieldName { get; set; }

        /// <summary>
        /// Gets or Sets ParentFieldDataType
        /// </summary>
        [DataMember(Name="ParentFieldDataType", EmitDefaultValue=false)]
        public string ParentFieldDataType { get; set; }

        /// <summary>
        /// Gets or Sets ParentFieldIsExpr
        /// </summary>
        [DataMember(Name="ParentFieldIsExpr", EmitDefaultValue=false)]
        public bool? ParentFieldIsExpr { get; set; }

        /// <summary>
        /// Gets or Sets ChildFieldName
        /// </summary>
        [DataMember(Name="ChildFieldName", EmitDefaultValue=false)]
        public string ChildFieldName { get; set; }

        /// <summary>
        /// Gets or Sets ChildFieldDataType
        /// </summary>
        [DataMember(Name="ChildFieldDataType", EmitDefaultValue=false)]
        public string ChildFieldDataType { get; set; }

        /// <summary>
        /// Gets or Sets ChildFieldIsExpr
        /// </summary>
        [DataMember(Name="ChildFieldIsExpr", EmitDefaultValue=false)]
        public bool? ChildFieldIsExpr { get; set; }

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
        /// Gets or Sets CompOp
        /// </summary>
        [DataMember(Name="CompOp", EmitDefaultValue=false)]
        public string CompOp { get; set; }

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
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            // Builds a multi-line dump for logs and debugging: a header line, one "Name: value"
            // line per property in declaration order, and a closing brace. A null property prints
            // its label followed by nothing, because appending a null object adds no text, so null
            // and an empty string look the same here.
            var sb = new StringBuilder();
            sb.Append("class IceTablesetsQueryRelationFieldDesignerRow {\n");
            sb.Append("  Company: ").Append(Company).Append("\n");
            sb.Append("  QueryID: ").Append(QueryID).Append("\n");
            // Guid values print in their standard hyphenated form, and the bool values below print
            // as True or False.
            sb.Append("  SubQueryID: ").Append(SubQueryID).Append("\n");
            sb.Append("  RelationID: ").Append(RelationID).Append("\n");
            sb.Append("  Seq: ").Append(Seq).Append("\n");
            sb.Append("  ParentFieldName: ").Append(ParentFieldName).Append("\n");
            sb.Append("  ParentFieldDataType: ").Append(ParentFieldDataType).Append("\n");
            sb.Append("  ParentFieldIsExpr: ").Append(ParentFieldIsExpr).Append("\n");
            sb.Append("  ChildFieldName: ").Append(ChildFieldName).Append("\n");
            sb.Append("  ChildFieldDataType: ").Append(ChildFieldDataType).Append("\n");
            sb.Append("  ChildFieldIsExpr: ").Append(ChildFieldIsExpr).Append("\n");
            sb.Append("  AndOr: ").Append(AndOr).Append("\n");
            sb.Append("  Neg: ").Append(Neg).Append("\n");
            sb.Append("  LeftP: ").Append(LeftP).Append("\n");
            sb.Append("  RightP: ").Append(RightP).Append("\n");
            sb.Append("  CompOp: ").Append(CompOp).Append("\n");
            sb.Append("  SysRevID: ").Append(SysRevID).Append("\n");
            sb.Append("  SysRowID: ").Append(SysRowID).Append("\n");
            sb.Append("  BitFlag: ").Append(BitFlag).Append("\n");
            sb.Append("  RowMod: ").Append(RowMod).Append("\n");
            // Every line, the closing brace included, ends with a bare \n whatever the platform's
            // newline is.
            sb.Append("}\n");
            return sb.ToString();
        }
  
        /// <summary>
        /// Returns the JSON string presentation of the object
        /// </summary>
        /// <returns>JSON string presentation of the object</returns>
        public virtual string ToJson()
        {
            // Serializes with indentation, so the output is meant for reading rather than compact
            // transfer. Names come from the DataMember attributes and null properties are omitted,
            // so a row built with only seq: 3 becomes an object with the single member Seq set to
            // 3.
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        /// <summary>
        /// Returns true if objects are equal
        /// </summary>
        /// <param name="input">Object to be compared</param>
        /// <returns>Boolean</returns>
        public override bool Equals(object input)
        {
            // The as cast turns null, and any object that is not this type, into null, which the
            // typed overload answers with false, so comparing against a string or a boxed number
            // never throws.
            return this.Equals(input as IceTablesetsQueryRelationFieldDesignerRow);
        }

        /// <summary>
        /// Returns true if IceTablesetsQueryRelationFieldDesignerRow instances are equal
        /// </summary>
        /// <param name="input">Instance of IceTablesetsQueryRelationFieldDesignerRow to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(IceTablesetsQueryRelationFieldDesignerRow input)
        {
            // A null argument is never equal, and this check has to come first because every later
            // clause reads members of input.
            if (input == null)
                return false;

            // Every property must match, and the chain stops at the first mismatch. In each
            // clause, == already holds when both sides are null or both hold the same value:
            // strings compare by content, case-sensitively, and nullable values compare their
            // underlying values. The right-hand branch calls Equals only when this side is
            // non-null, so one null side against a value gives false without throwing. For
            // example, Company "A" against "a" is unequal, and Neg null against Neg false is
            // unequal, because null and false are different states of a bool?.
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
                    this.RelationID == input.RelationID ||
                    (this.RelationID != null &&
                    this.RelationID.Equals(input.RelationID))
                ) && 
                (
                    this.Seq == input.Seq ||
                    (this.Seq != null &&
                    this.Seq.Equals(input.Seq))
                ) && 
                (
                    this.ParentFieldName == input.ParentFieldName ||
                    (this.ParentFieldName != null &&
                    this.ParentFieldName.Equals(input.ParentFieldName))
                ) && 
                (
                    this.ParentFieldDataType == input.ParentFieldDataType ||
                    (this.ParentFieldDataType != null &&
                    this.ParentFieldDataType.Equals(input.ParentFieldDataType))
                ) && 
                (
                    this.ParentFieldIsExpr == input.ParentFieldIsExpr ||
                    (this.ParentFieldIsExpr != null &&
                    this.ParentFieldIsExpr.Equals(input.ParentFieldIsExpr))
                ) && 
                (
                    this.ChildFieldName == input.ChildFieldName ||
                    (this.ChildFieldName != null &&
                    this.ChildFieldName.Equals(input.ChildFieldName))
                ) && 
                (
                    this.ChildFieldDataType == input.ChildFieldDataType ||
                    (this.ChildFieldDataType != null &&
                    this.ChildFieldDataType.Equals(input.ChildFieldDataType))
                ) && 
                (
                    this.ChildFieldIsExpr == input.ChildFieldIsExpr ||
                    (this.ChildFieldIsExpr != null &&
                    this.ChildFieldIsExpr.Equals(input.ChildFieldIsExpr))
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
                    this.CompOp == input.CompOp ||
                    (this.CompOp != null &&
                    this.CompOp.Equals(input.CompOp))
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
            // With several values set, the arithmetic below overflows int, and unchecked makes it
            // wrap instead of raising OverflowException even if the project turns on checked
            // arithmetic.
            unchecked // Overflow is fine, just wrap
            {
                // Starts from 41 and, for each non-null property in declaration order, multiplies
                // by 59 and adds that property's hash, so the order of properties matters. With
                // only Seq = 3 set, the result is 41 × 59 + 3 = 2422, and adding BitFlag = 1 gives
                // 2422 × 59 + 1 = 142899.
                int hashCode = 41;
                // A null property adds nothing and skips the multiply, so a row with only Company
                // "X" and a row with only QueryID "X" hash alike. That collision is allowed
                // because Equals still tells them apart, and a row with every property null hashes
                // to 41.
                if (this.Company != null)
                    hashCode = hashCode * 59 + this.Company.GetHashCode();
                if (this.QueryID != null)
                    hashCode = hashCode * 59 + this.QueryID.GetHashCode();
                if (this.SubQueryID != null)
                    hashCode = hashCode * 59 + this.SubQueryID.GetHashCode();
                if (this.RelationID != null)
                    hashCode = hashCode * 59 + this.RelationID.GetHashCode();
                if (this.Seq != null)
                    hashCode = hashCode * 59 + this.Seq.GetHashCode();
                if (this.ParentFieldName != null)
                    hashCode = hashCode * 59 + this.ParentFieldName.GetHashCode();
                if (this.ParentFieldDataType != null)
                    hashCode = hashCode * 59 + this.ParentFieldDataType.GetHashCode();
                // A bool? adds 1 for true and 0 for false, but false still triggers the multiply
                // by 59, so a false ParentFieldIsExpr gives a different hash from a null one.
                if (this.ParentFieldIsExpr != null)
                    hashCode = hashCode * 59 + this.ParentFieldIsExpr.GetHashCode();
                if (this.ChildFieldName != null)
                    hashCode = hashCode * 59 + this.ChildFieldName.GetHashCode();
                if (this.ChildFieldDataType != null)
                    hashCode = hashCode * 59 + this.ChildFieldDataType.GetHashCode();
                if (this.ChildFieldIsExpr != null)
                    hashCode = hashCode * 59 + this.ChildFieldIsExpr.GetHashCode();
                if (this.AndOr != null)
                    hashCode = hashCode * 59 + this.AndOr.GetHashCode();
                if (this.Neg != null)
                    hashCode = hashCode * 59 + this.Neg.GetHashCode();
                if (this.LeftP != null)
                    hashCode = hashCode * 59 + this.LeftP.GetHashCode();
                if (this.RightP != null)
                    hashCode = hashCode * 59 + this.RightP.GetHashCode();
                if (this.CompOp != null)
                    hashCode = hashCode * 59 + this.CompOp.GetHashCode();
                // A long contributes its low 32 bits XORed with its high 32 bits, so SysRevID 5
                // adds 5.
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
        IEnumerable<System.ComponentModel.DataAnnotations.ValidationResult> IValidatableObject.Validate(ValidationContext validationContext)
        {
            // Yields no results, so validation that reaches this row through IValidatableObject
            // reports it as valid whatever its values. Because it is an explicit interface member,
            // it can be called only through an IValidatableObject reference.
            yield break;
        }
    }
}
