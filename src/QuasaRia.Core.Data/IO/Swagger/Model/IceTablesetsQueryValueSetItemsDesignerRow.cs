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
    /// IceTablesetsQueryValueSetItemsDesignerRow
    /// </summary>
    [DataContract]
    public class IceTablesetsQueryValueSetItemsDesignerRow : IEquatable<IceTablesetsQueryValueSetItemsDesignerRow>, IValidatableObject
    { 
        /// <summary>
        /// Initializes a new instance of the <see cref="IceTablesetsQueryValueSetItemsDesignerRow" /> class.
        /// </summary>
        /// <param name="company">Company.</param>
        /// <param name="queryID">QueryID.</param>
        /// <param name="valueSetID">ValueSetID.</param>
        /// <param name="itemValue">ItemValue.</param>
        /// <param name="sysRevID">SysRevID.</param>
        /// <param name="sysRowID">SysRowID.</param>
        /// <param name="bitFlag">BitFlag.</param>
        /// <param name="rowMod">RowMod.</param>
        public IceTablesetsQueryValueSetItemsDesignerRow(string company = null, string queryID = null, string valueSetID = null, string itemValue = null, long? sysRevID = null, Guid? sysRowID = null, int? bitFlag = null, string rowMod = null)
        {
            // Each argument is stored as given, with no checks, so any property may stay null
            // after construction.
            this.Company = company;
            this.QueryID = queryID;
            this.ValueSetID = valueSetID;
            this.ItemValue = itemValue;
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
        /// Gets or Sets ValueSetID
        /// </summary>
        [DataMember(Name="ValueSetID", EmitDefaultValue=false)]
        public string ValueSetID { get; set; }

        /// <summary>
        /// Gets or Sets ItemValue
        /// </summary>
        [DataMember(Name="ItemValue", EmitDefaultValue=false)]
        public string ItemValue { get; set; }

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
            // Null properties are appended as empty text, so an unset field shows as "Company: "
            // with nothing after it.
            var sb = new StringBuilder();
            sb.Append("class IceTablesetsQueryValueSetItemsDesignerRow {\n");
            sb.Append("  Company: ").Append(Company).Append("\n");
            sb.Append("  QueryID: ").Append(QueryID).Append("\n");
            sb.Append("  ValueSetID: ").Append(ValueSetID).Append("\n");
            sb.Append("  ItemValue: ").Append(ItemValue).Append("\n");
            sb.Append("  SysRevID: ").Append(SysRevID).Append("\n");
            sb.Append("  SysRowID: ").Append(SysRowID).Append("\n");
            sb.Append("  BitFlag: ").Append(BitFlag).Append("\n");
            sb.Append("  RowMod: ").Append(RowMod).Append("\n");
            sb.Append("}\n");
            return sb.ToString();
        }
  
        /// <summary>
        /// Returns the JSON string presentation of the object
        /// </summary>
        /// <returns>JSON string presentation of the object</returns>
        public virtual string ToJson()
        {
            // Json.NET follows the DataContract and DataMember attributes, so the member names in
            // the JSON match the Name values above. Null members are left out because
            // EmitDefaultValue is false.
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        /// <summary>
        /// Returns true if objects are equal
        /// </summary>
        /// <param name="input">Object to be compared</param>
        /// <returns>Boolean</returns>
        public override bool Equals(object input)
        {
            // A null argument or one of another type becomes null after the cast, so the typed
            // overload returns false for it.
            return this.Equals(input as IceTablesetsQueryValueSetItemsDesignerRow);
        }

        /// <summary>
        /// Returns true if IceTablesetsQueryValueSetItemsDesignerRow instances are equal
        /// </summary>
        /// <param name="input">Instance of IceTablesetsQueryValueSetItemsDesignerRow to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(IceTablesetsQueryValueSetItemsDesignerRow input)
        {
            // An instance is never equal to null. Two instances are equal only when every one of
            // the eight properties matches.
            if (input == null)
                return false;

            // Each clause first compares with ==, so two nulls count as equal. Equals is called
            // only when this side is non-null, and a null on the other side then gives false.
            // Strings are compared ordinally and case-sensitively.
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
                    this.ValueSetID == input.ValueSetID ||
                    (this.ValueSetID != null &&
                    this.ValueSetID.Equals(input.ValueSetID))
                ) && 
                (
                    this.ItemValue == input.ItemValue ||
                    (this.ItemValue != null &&
                    this.ItemValue.Equals(input.ItemValue))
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
            // With unchecked arithmetic a large product wraps around instead of throwing
            // OverflowException.
            unchecked // Overflow is fine, just wrap
            {
                // The hash starts at 41, and each non-null property folds in as hash * 59 + its
                // own hash. For example, with only Company set, the result is 41 * 59 +
                // Company.GetHashCode(), which is 2419 plus that hash.
                int hashCode = 41;
                // Null properties are skipped rather than mixed in as zero. Rows that differ only
                // in which fields are null can therefore share a hash code, but they still differ
                // under Equals.
                if (this.Company != null)
                    hashCode = hashCode * 59 + this.Company.GetHashCode();
                if (this.QueryID != null)
                    hashCode = hashCode * 59 + this.QueryID.GetHashCode();
                if (this.ValueSetID != null)
                    hashCode = hashCode * 59 + this.ValueSetID.GetHashCode();
                if (this.ItemValue != null)
                    hashCode = hashCode * 59 + this.ItemValue.GetHashCode();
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
            // No rules are checked here, so validation always passes, including for rows whose
            // properties are all null.
            yield break;
        }
    }

}
