/*
 * Holds one row of field attribute data as thirteen nullable, publicly settable properties, each
 * mapped by a DataMember attribute to a serialized name equal to the property name. The
 * constructor only assigns its optional arguments, so callers can pass any subset by name and the
 * rest stay null. ToString and ToJson render the row as text, Equals and GetHashCode compare rows
 * by the values of all thirteen properties, and the IValidatableObject hook reports nothing.
 * Instances share no state and need no particular call order.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.ComponentModel.DataAnnotations;
using TypeAlias = System.Type;

namespace IO.Swagger.Model
{ 
    /// <summary>
    /// IceTablesetsQueryFieldAttributeDesignerRow
    /// </summary>
    [DataContract]
    public class IceTablesetsQueryFieldAttributeDesignerRow : IEquatable<IceTablesetsQueryFieldAttributeDesignerRow>, IValidatableObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IceTablesetsQueryFieldAttributeDesignerRow" /> class.
        /// </summary>
        /// <param name="company">Company.</param>
        /// <param name="queryID">QueryID.</param>
        /// <param name="subQueryID">SubQueryID.</param>
        /// <param name="tableID">TableID.</param>
        /// <param name="fieldName">FieldName.</param>
        /// <param name="attributeName">AttributeName.</param>
        /// <param name="value">Value.</param>
        /// <param name="systemFlag">SystemFlag.</param>
        /// <param name="sysRevID">SysRevID.</param>
        /// <param name="sysRowID">SysRowID.</param>
        /// <param name="isOverriden">IsOverriden.</param>
        /// <param name="bitFlag">BitFlag.</param>
        /// <param name="rowMod">RowMod.</param>
        public IceTablesetsQueryFieldAttributeDesignerRow(string company = null, string queryID = null, Guid? subQueryID = null, string tableID = null, string fieldName = null, string attributeName = null, string value = null, bool? systemFlag = null, long? sysRevID = null, Guid? sysRowID = null, bool? isOverriden = null, int? bitFlag = null, string rowMod = null)
        {
            // Arguments are stored as given, with no checks or conversions. A call with no
            // arguments yields a row whose properties are all null. Because the setters stay
            // public, callers can change any value after construction.
            this.Company = company;
            this.QueryID = queryID;
            this.SubQueryID = subQueryID;
            this.TableID = tableID;
            this.FieldName = fieldName;
            this.AttributeName = attributeName;
            this.Value = value;
            this.SystemFlag = systemFlag;
            this.SysRevID = sysRevID;
            this.SysRowID = sysRowID;
            this.IsOverriden = isOverriden;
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
        /// Gets or Sets TableID
        /// </summary>
        [DataMember(Name="TableID", EmitDefaultValue=false)]
        public string TableID { get; set; }

        /// <summary>
        /// Gets or Sets FieldName
        /// </summary>
        [DataMember(Name="FieldName", EmitDefaultValue=false)]
        public string FieldName { get; set; }

        /// <summary>
        /// Gets or Sets AttributeName
        /// </summary>
        [DataMember(Name="AttributeName", EmitDefaultValue=false)]
        public string AttributeName { get; set; }

        /// <summary>
        /// Gets or Sets Value
        /// </summary>
        [DataMember(Name="Value", EmitDefaultValue=false)]
        public string Value { get; set; }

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
        /// Gets or Sets IsOverriden
        /// </summary>
        [DataMember(Name="IsOverriden", EmitDefaultValue=false)]
        public bool? IsOverriden { get; set; }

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
            // Each line has the form "label: value". StringBuilder.Append with a null object
            // appends nothing, so a null property prints as its label followed directly by the
            // newline.
            StringBuilder sb = new StringBuilder();
            sb.Append("class IceTablesetsQueryFieldAttributeDesignerRow {\n");
            sb.Append("  Company: ").Append(Company).Append("\n");
            sb.Append("  QueryID: ").Append(QueryID).Append("\n");
            // A Guid appends in its default hyphenated form. Nullable structs are boxed here, so a
            // null SubQueryID or SysRowID prints as an empty value, like a null string.
            sb.Append("  SubQueryID: ").Append(SubQueryID).Append("\n");
            sb.Append("  TableID: ").Append(TableID).Append("\n");
            sb.Append("  FieldName: ").Append(FieldName).Append("\n");
            sb.Append("  AttributeName: ").Append(AttributeName).Append("\n");
            sb.Append("  Value: ").Append(Value).Append("\n");
            // Boolean values print as "True" or "False", and integer values print in the current
            // culture's default format.
            sb.Append("  SystemFlag: ").Append(SystemFlag).Append("\n");
            sb.Append("  SysRevID: ").Append(SysRevID).Append("\n");
            sb.Append("  SysRowID: ").Append(SysRowID).Append("\n");
            sb.Append("  IsOverriden: ").Append(IsOverriden).Append("\n");
            sb.Append("  BitFlag: ").Append(BitFlag).Append("\n");
            sb.Append("  RowMod: ").Append(RowMod).Append("\n");
            // The closing brace and trailing newline make each row a self-contained block when
            // several rows are joined.
            sb.Append("}\n");
            return sb.ToString();
        }
  
        /// <summary>
        /// Returns the JSON string presentation of the object
        /// </summary>
        /// <returns>JSON string presentation of the object</returns>
        public virtual string ToJson()
        {
            // Json.NET honours the DataContract and DataMember attributes, so the DataMember names
            // become the JSON keys. EmitDefaultValue=false leaves out any property that is null,
            // so an all-null row serializes as an empty object. The method is virtual, so
            // subclasses can change how the row is serialized.
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        /// <summary>
        /// Returns true if objects are equal
        /// </summary>
        /// <param name="input">Object to be compared</param>
        /// <returns>Boolean</returns>
        public override bool Equals(object input)
        {
            // The "as" cast yields null for a null argument or for an object that is not this type
            // or a subclass. In either case the typed overload returns false.
            return this.Equals(input as IceTablesetsQueryFieldAttributeDesignerRow);
        }

        /// <summary>
        /// Returns true if IceTablesetsQueryFieldAttributeDesignerRow instances are equal
        /// </summary>
        /// <param name="input">Instance of IceTablesetsQueryFieldAttributeDesignerRow to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(IceTablesetsQueryFieldAttributeDesignerRow input)
        {
            // A null argument is never equal, even to a row whose properties are all null.
            if (input == null)
                return false;

            // For each property, == is true when both values are null or when they hold equal
            // values. The right-hand clause is only reached when they differ. Strings compare
            // ordinally and case-sensitively, so "ABC" and "abc" differ. Every property must
            // match, so two rows that differ only in RowMod are unequal. The runtime type is not
            // compared, so a subclass instance with the same values counts as equal.
            return 
                (
                    this.Company == input.Company ||
                    this.Company != null &&
                    this.Company.Equals(input.Company)
                ) && 
                (
                    this.QueryID == input.QueryID ||
                    this.QueryID != null &&
                    this.QueryID.Equals(input.QueryID)
                ) && 
                (
                    this.SubQueryID == input.SubQueryID ||
                    this.SubQueryID != null &&
                    this.SubQueryID.Equals(input.SubQueryID)
                ) && 
                (
                    this.TableID == input.TableID ||
                    this.TableID != null &&
                    this.TableID.Equals(input.TableID)
                ) && 
                (
                    this.FieldName == input.FieldName ||
                    this.FieldName != null &&
                    this.FieldName.Equals(input.FieldName)
                ) && 
                (
                    this.AttributeName == input.AttributeName ||
                    this.AttributeName != null &&
                    this.AttributeName.Equals(input.AttributeName)
                ) && 
                (
                    this.Value == input.Value ||
                    this.Value != null &&
                    this.Value.Equals(input.Value)
                ) && 
                (
                    this.SystemFlag == input.SystemFlag ||
                    this.SystemFlag != null &&
                    this.SystemFlag.Equals(input.SystemFlag)
                ) && 
                (
                    this.SysRevID == input.SysRevID ||
                    this.SysRevID != null &&
                    this.SysRevID.Equals(input.SysRevID)
                ) && 
                (
                    this.SysRowID == input.SysRowID ||
                    this.SysRowID != null &&
                    this.SysRowID.Equals(input.SysRowID)
                ) && 
                (
                    this.IsOverriden == input.IsOverriden ||
                    this.IsOverriden != null &&
                    this.IsOverriden.Equals(input.IsOverriden)
                ) && 
                (
                    this.BitFlag == input.BitFlag ||
                    this.BitFlag != null &&
                    this.BitFlag.Equals(input.BitFlag)
                ) && 
                (
                    this.RowMod == input.RowMod ||
                    this.RowMod != null &&
                    this.RowMod.Equals(input.RowMod)
                );
        }

        /// <summary>
        /// Gets the hash code
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            // The unchecked block makes the multiply-and-add wrap around on overflow instead of
            // throwing. This holds even when the project is compiled with overflow checking on.
            unchecked // Overflow is fine, just wrap
            {
                // Each non-null property folds in as hash * 59 + its own hash. For example, if
                // only BitFlag is set, to 3, the result is 41 * 59 + 3 = 2422, because a nullable
                // int hashes to its value.
                int hash = 41;
                    // A null property is skipped rather than contributing zero. Rows that differ
                    // only in which property is null can therefore share a hash code. That is
                    // allowed, because equal rows still always produce equal hashes.
                    if (this.Company != null)
                    hash = hash * 59 + this.Company.GetHashCode();
                    if (this.QueryID != null)
                    hash = hash * 59 + this.QueryID.GetHashCode();
                    if (this.SubQueryID != null)
                    hash = hash * 59 + this.SubQueryID.GetHashCode();
                    if (this.TableID != null)
                    hash = hash * 59 + this.TableID.GetHashCode();
                    if (this.FieldName != null)
                    hash = hash * 59 + this.FieldName.GetHashCode();
                    if (this.AttributeName != null)
                    hash = hash * 59 + this.AttributeName.GetHashCode();
                    // String hash codes are not guaranteed to be stable across processes, so the
                    // result should not be stored or sent elsewhere.
                    if (this.Value != null)
                    hash = hash * 59 + this.Value.GetHashCode();
                    if (this.SystemFlag != null)
                    hash = hash * 59 + this.SystemFlag.GetHashCode();
                    if (this.SysRevID != null)
                    hash = hash * 59 + this.SysRevID.GetHashCode();
                    if (this.SysRowID != null)
                    hash = hash * 59 + this.SysRowID.GetHashCode();
                    if (this.IsOverriden != null)
                    hash = hash * 59 + this.IsOverriden.GetHashCode();
                    if (this.BitFlag != null)
                    hash = hash * 59 + this.BitFlag.GetHashCode();
                    if (this.RowMod != null)
                    hash = hash * 59 + this.RowMod.GetHashCode();
                // The hash depends on mutable properties. If a row is changed while it is a key in
                // a dictionary or a member of a hash set, later lookups can fail to find it.
                return hash;
            }
        }

        /// <summary>
        /// To validate all properties of the instance
        /// </summary>
        /// <param name="validationContext">Validation context</param>
        /// <returns>Validation Result</returns>
        IEnumerable<System.ComponentModel.DataAnnotations.ValidationResult> IValidatableObject.Validate(ValidationContext validationContext)
        {
            // The method is implemented explicitly, so it is reachable only through the
            // IValidatableObject interface, for example from Validator. It yields an empty
            // sequence, so every combination of values, including all nulls, passes validation.
            yield break;
        }
    }

}
