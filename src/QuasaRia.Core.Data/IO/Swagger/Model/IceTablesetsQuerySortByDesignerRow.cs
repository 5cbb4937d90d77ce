/*
 * Holds one row of twelve nullable values (strings, a Guid, ints, a long and a bool) and moves it
 * to and from JSON. Every constructor argument is optional and copied straight into a public,
 * settable property, so any subset can be filled. Newtonsoft.Json follows the DataContract and
 * DataMember attributes, writing each property under its DataMember name and dropping the null
 * ones. Equals and GetHashCode cover the same twelve properties in declaration order, so equal
 * rows always hash alike, and Validate reports nothing.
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
    /// Equality is by value across all twelve properties, so two instances with identical values
    /// count as one HashSet member or Dictionary key. Because the setters stay public and feed the
    /// hash, a row changed after insertion is no longer found under its old hash.
    /// </summary>
    [DataContract]
    public class IceTablesetsQuerySortByDesignerRow :  IEquatable<IceTablesetsQuerySortByDesignerRow>, IValidatableObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IceTablesetsQuerySortByDesignerRow" /> class.
        /// </summary>
        /// <param name="company">Company.</param>
        /// <param name="queryID">QueryID.</param>
        /// <param name="subQueryID">SubQueryID.</param>
        /// <param name="tableID">TableID.</param>
        /// <param name="fieldName">FieldName.</param>
        /// <param name="seq">Seq.</param>
        /// <param name="isAsc">IsAsc.</param>
        /// <param name="sysRevID">SysRevID.</param>
        /// <param name="sysRowID">SysRowID.</param>
        /// <param name="displayName">DisplayName.</param>
        /// <param name="bitFlag">BitFlag.</param>
        /// <param name="rowMod">RowMod.</param>
        public IceTablesetsQuerySortByDesignerRow(string company = null, string queryID = null, Guid? subQueryID = null, string tableID = null, string fieldName = null, int? seq = null, bool? isAsc = null, long? sysRevID = null, Guid? sysRowID = null, string displayName = null, int? bitFlag = null, string rowMod = null)
        {
            // No argument is checked or converted, and an omitted one stays null; null properties
            // are the ones ToJson omits and GetHashCode skips. For example, passing only isAsc:
            // false gives a row whose sole non-null value is IsAsc.
            this.Company = company;
            this.QueryID = queryID;
            this.SubQueryID = subQueryID;
            this.TableID = tableID;
            this.FieldName = fieldName;
            this.Seq = seq;
            this.IsAsc = isAsc;
            this.SysRevID = sysRevID;
            this.SysRowID = sysRowID;
            this.DisplayName = displayName;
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
        /// Gets or Sets Seq
        /// </summary>
        [DataMember(Name="Seq", EmitDefaultValue=false)]
        public int? Seq { get; set; }

        /// <summary>
        /// Gets or Sets IsAsc
        /// </summary>
        [DataMember(Name="IsAsc", EmitDefaultValue=false)]
        public bool? IsAsc { get; set; }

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
        /// Gets or Sets DisplayName
        /// </summary>
        [DataMember(Name="DisplayName", EmitDefaultValue=false)]
        public string DisplayName { get; set; }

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
            // Produces a readable multi-line dump: a header with the class name, a "Name: value"
            // line per property in declaration order, then a closing brace. A null value prints as
            // nothing after its label, so a null DisplayName and an empty one look identical,
            // while IsAsc prints as True or False.
            var sb = new StringBuilder();
            sb.Append("class IceTablesetsQuerySortByDesignerRow {\n");
            sb.Append("  Company: ").Append(Company).Append("\n");
            sb.Append("  QueryID: ").Append(QueryID).Append("\n");
            sb.Append("  SubQueryID: ").Append(SubQueryID).Append("\n");
            sb.Append("  TableID: ").Append(TableID).Append("\n");
            sb.Append("  FieldName: ").Append(FieldName).Append("\n");
            sb.Append("  Seq: ").Append(Seq).Append("\n");
            sb.Append("  IsAsc: ").Append(IsAsc).Append("\n");
            sb.Append("  SysRevID: ").Append(SysRevID).Append("\n");
            sb.Append("  SysRowID: ").Append(SysRowID).Append("\n");
            sb.Append("  DisplayName: ").Append(DisplayName).Append("\n");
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
            // The output is indented for reading. Names follow the DataMember attributes and null
            // properties are left out, so a row built with only fieldName set serializes to an
            // object with the single member FieldName.
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        /// <summary>
        /// Returns true if objects are equal
        /// </summary>
        /// <param name="input">Object to be compared</param>
        /// <returns>Boolean</returns>
        public override bool Equals(object input)
        {
            // Any argument that is null or of another type becomes null through the cast, so it
            // compares unequal instead of throwing.
            return this.Equals(input as IceTablesetsQuerySortByDesignerRow);
        }

        /// <summary>
        /// Returns true if IceTablesetsQuerySortByDesignerRow instances are equal
        /// </summary>
        /// <param name="input">Instance of IceTablesetsQuerySortByDesignerRow to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(IceTablesetsQuerySortByDesignerRow input)
        {
            // This guard protects the member reads below, and a null row is never equal to an
            // instance.
            if (input == null)
                return false;

            // All twelve properties must match, checked in declaration order and stopping at the
            // first difference. Each clause holds when == finds both sides null or holding equal
            // values, with strings compared by exact, case-sensitive content. Otherwise Equals is
            // tried only on a non-null left side, so null against a value is false. For example,
            // IsAsc true against null is unequal, as is TableID "A" against "a".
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
                    this.FieldName == input.FieldName ||
                    (this.FieldName != null &&
                    this.FieldName.Equals(input.FieldName))
                ) && 
                (
                    this.Seq == input.Seq ||
                    (this.Seq != null &&
                    this.Seq.Equals(input.Seq))
                ) && 
                (
                    this.IsAsc == input.IsAsc ||
                    (this.IsAsc != null &&
                    this.IsAsc.Equals(input.IsAsc))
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
                    this.DisplayName == input.DisplayName ||
                    (this.DisplayName != null &&
                    this.DisplayName.Equals(input.DisplayName))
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
            // Repeated multiplication by 59 soon exceeds int range, and unchecked lets it wrap
            // instead of raising OverflowException even in a build that enables checked
            // arithmetic.
            unchecked // Overflow is fine, just wrap
            {
                // Seeded with 41, each non-null property, in declaration order, multiplies the
                // running value by 59 and adds its own hash. With only Seq = 2 set, the result is
                // 41 × 59 + 2 = 2421, and a row with every property null hashes to 41.
                int hashCode = 41;
                if (this.Company != null)
                    hashCode = hashCode * 59 + this.Company.GetHashCode();
                if (this.QueryID != null)
                    hashCode = hashCode * 59 + this.QueryID.GetHashCode();
                if (this.SubQueryID != null)
                    hashCode = hashCode * 59 + this.SubQueryID.GetHashCode();
                if (this.TableID != null)
                    hashCode = hashCode * 59 + this.TableID.GetHashCode();
                if (this.FieldName != null)
                    hashCode = hashCode * 59 + this.FieldName.GetHashCode();
                if (this.Seq != null)
                    hashCode = hashCode * 59 + this.Seq.GetHashCode();
                // IsAsc adds 1 for true and 0 for false, yet false still triggers the multiply, so
                // a false IsAsc and a null IsAsc give different hashes.
                if (this.IsAsc != null)
                    hashCode = hashCode * 59 + this.IsAsc.GetHashCode();
                if (this.SysRevID != null)
                    hashCode = hashCode * 59 + this.SysRevID.GetHashCode();
                if (this.SysRowID != null)
                    hashCode = hashCode * 59 + this.SysRowID.GetHashCode();
                if (this.DisplayName != null)
                    hashCode = hashCode * 59 + this.DisplayName.GetHashCode();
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
            yield break;
        }
    }
}
