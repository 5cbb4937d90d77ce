using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using System.Text;
using Newtonsoft.Json;



namespace IO.Swagger.Model
{
    #region Data
    /// <summary>
    /// A Query Tablesets
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class IceTablesetsQueryGroupByDesignerRow : IEquatable<IceTablesetsQueryGroupByDesignerRow>, IValidatableObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IceTablesetsQueryGroupByDesignerRow" /> class.
        /// </summary>
        /// <param name="company">Company.</param>
        /// <param name="queryID">QueryID.</param>
        /// <param name="subQueryID">SubQueryID.</param>
        /// <param name="groupByID">GroupByID.</param>
        /// <param name="expression">Expression.</param>
        /// <param name="seq">Seq.</param>
        /// <param name="systemFlag">SystemFlag.</param>
        /// <param name="sysRevID">SysRevID.</param>
        /// <param name="sysRowID">SysRowID.</param>
        /// <param name="bitFlag">BitFlag.</param>
        /// <param name="rowMod">RowMod.</param>
        public IceTablesetsQueryGroupByDesignerRow(string company = null, string queryID = null, Guid? subQueryID = null, Guid? groupByID = null, string expression = null, int? seq = null, bool? systemFlag = null, long? sysRevID = null, Guid? sysRowID = null, int? bitFlag = null, string rowMod = null)
        {
            // Every argument is optional and stored as given. Nothing is checked or defaulted, so
            // a record built with no arguments has every property null.
            this.Company = company;
            this.QueryID = queryID;
            this.SubQueryID = subQueryID;
            this.GroupByID = groupByID;
            this.Expression = expression;
            this.Seq = seq;
            this.SystemFlag = systemFlag;
            this.SysRevID = sysRevID;
            this.SysRowID = sysRowID;
            this.BitFlag = bitFlag;
            this.RowMod = rowMod;
        }

        /// <summary>
        /// Get or Set Company
        /// </summary>
        [DataMember(Name = "Company", EmitDefaultValue = false)]
        public string Company { get; set; }

        /// <summary>
        /// Get or Set QueryID
        /// </summary>
        [DataMember(Name = "QueryID", EmitDefaultValue = false)]
        public string QueryID { get; set; }

        /// <summary>
        /// Get or Set SubQueryID
        /// </summary>
        [DataMember(Name = "SubQueryID", EmitDefaultValue = false)]
        public Guid? SubQueryID { get; set; }

        /// <summary>
        /// Get or Set GroupByID
        /// </summary>
        [DataMember(Name = "GroupByID", EmitDefaultValue = false)]
        public Guid? GroupByID { get; set; }

        /// <summary>
        /// Get or Set Expression
        /// </summary>
        [DataMember(Name = "Expression", EmitDefaultValue = false)]
        public string Expression { get; set; }

        /// <summary>
        /// Get or Set Seq
        /// </summary>
        [DataMember(Name = "Seq", EmitDefaultValue = false)]
        public int? Seq { get; set; }

        /// <summary>
        /// Get or Set SystemFlag
        /// </summary>
        [DataMember(Name = "SystemFlag", EmitDefaultValue = false)]
        public bool? SystemFlag { get; set; }

        /// <summary>
        /// Get or Set SysRevID
        /// </summary>
        [DataMember(Name = "SysRevID", EmitDefaultValue = false)]
        public long? SysRevID { get; set; }

        /// <summary>
        /// Get or Set SysRowID
        /// </summary>
        [DataMember(Name = "SysRowID", EmitDefaultValue = false)]
        public Guid? SysRowID { get; set; }

        /// <summary>
        /// Get or Set BitFlag
        /// </summary>
        [DataMember(Name = "BitFlag", EmitDefaultValue = false)]
        public int? BitFlag { get; set; }

        /// <summary>
        /// Get or Set RowMod
        /// </summary>
        [DataMember(Name = "RowMod", EmitDefaultValue = false)]
        public string RowMod { get; set; }


        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            // This text is for logs and debugging, not for parsing. A null property appends
            // nothing, so it shows as an empty value after its label. An empty string looks the
            // same.
            var sb = new StringBuilder();
            sb.Append("class IceTablesetsQueryGroupByDesignerRow {\n");
            sb.Append("  Company: ").Append(Company).Append("\n");
            sb.Append("  QueryID: ").Append(QueryID).Append("\n");
            sb.Append("  SubQueryID: ").Append(SubQueryID).Append("\n");
            sb.Append("  GroupByID: ").Append(GroupByID).Append("\n");
            sb.Append("  Expression: ").Append(Expression).Append("\n");
            sb.Append("  Seq: ").Append(Seq).Append("\n");
            sb.Append("  SystemFlag: ").Append(SystemFlag).Append("\n");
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
            // Newtonsoft.Json honours the DataContract and DataMember attributes. Only the listed
            // properties are written, under the names given in the attributes. Because
            // EmitDefaultValue is false, a property that is null is left out of the output instead
            // of being written as null. A bool set to false or a number set to zero is still
            // written, since the default of a nullable type is null.
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        /// <summary>
        /// Returns true if objects are equal
        /// </summary>
        /// <param name="input">Object to be compared</param>
        /// <returns>Boolean</returns>
        public override bool Equals(object input)
        {
            // The "as" cast yields null for any other type, which the typed overload treats as
            // unequal. A derived instance still casts successfully and is compared only on these
            // properties.
            return this.Equals(input as IceTablesetsQueryGroupByDesignerRow);
        }

        /// <summary>
        /// Returns true if IceTablesetsQueryGroupByDesignerRow instances are equal
        /// </summary>
        /// <param name="input">Instance of IceTablesetsQueryGroupByDesignerRow to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(IceTablesetsQueryGroupByDesignerRow input)
        {
            // A null argument, or an object of another type passed through Equals(object), is
            // never equal to this instance.
            if (input == null)
                return false;

            // Each clause accepts two values that are both null, or are equal by value. The == on
            // the nullable Guid, int, long and bool properties is lifted, so null equals only
            // null. String comparison is ordinal and case-sensitive. Every property takes part,
            // including SysRevID, SysRowID and RowMod, so rows with the same content but different
            // revision or row state are unequal.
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
                    this.GroupByID == input.GroupByID ||
                    (this.GroupByID != null &&
                    this.GroupByID.Equals(input.GroupByID))
                ) &&
                (
                    this.Expression == input.Expression ||
                    (this.Expression != null &&
                    this.Expression.Equals(input.Expression))
                ) &&
                (
                    this.Seq == input.Seq ||
                    (this.Seq != null &&
                    this.Seq.Equals(input.Seq))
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
            // Multiplying by 59 for eleven properties overflows Int32 quickly. The unchecked block
            // lets the value wrap instead of throwing, even when the project builds with overflow
            // checking on.
            unchecked // Overflow is fine, just wrap
            {
                // The seed 41 and multiplier 59 fold each non-null property into the hash in
                // declaration order. A record with every property null hashes to 41. A record with
                // only Company set hashes to 41 * 59 + Company.GetHashCode(), which is 2419 plus
                // the string's hash.
                var hashCode = 41;
                // A null property is skipped rather than hashed as zero. Two records whose
                // non-null values match in the same order can therefore share a hash even when
                // different properties are set. Equals still tells them apart, so dictionaries and
                // sets keep working.
                if (this.Company != null)
                    hashCode = hashCode * 59 + this.Company.GetHashCode();
                if (this.QueryID != null)
                    hashCode = hashCode * 59 + this.QueryID.GetHashCode();
                if (this.SubQueryID != null)
                    hashCode = hashCode * 59 + this.SubQueryID.GetHashCode();
                if (this.GroupByID != null)
                    hashCode = hashCode * 59 + this.GroupByID.GetHashCode();
                if (this.Expression != null)
                    hashCode = hashCode * 59 + this.Expression.GetHashCode();
                if (this.Seq != null)
                    hashCode = hashCode * 59 + this.Seq.GetHashCode();
                if (this.SystemFlag != null)
                    hashCode = hashCode * 59 + this.SystemFlag.GetHashCode();
                if (this.SysRevID != null)
                    hashCode = hashCode * 59 + this.SysRevID.GetHashCode();
                if (this.SysRowID != null)
                    hashCode = hashCode * 59 + this.SysRowID.GetHashCode();
                if (this.BitFlag != null)
                    hashCode = hashCode * 59 + this.BitFlag.GetHashCode();
                if (this.RowMod != null)
                    hashCode = hashCode * 59 + this.RowMod.GetHashCode();
                // All properties are settable, so the hash changes whenever one of them changes. A
                // record must not be mutated while it sits in a HashSet or serves as a Dictionary
                // key, or it can no longer be found there.
                return hashCode;
            }
        }

        /// <summary>
        /// To validate all properties of the instance
        /// </summary>
        /// <param name="validationContext">Validation context</param>
        /// <returns>Validation Result</returns>
        IEnumerable<System.ComponentModel.DataAnnotations.ValidationResult> IValidatableObject.Validate(System.ComponentModel.DataAnnotations.ValidationContext validationContext)
        {
            // No rule is checked here, so DataAnnotations validation always reports this record as
            // valid, whatever its properties hold.
            yield break;
        }
    }

    /// <summary>
    /// A Query Tablesets
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class IceTablesetsQueryParameterDesignerRow : IEquatable<IceTablesetsQueryParameterDesignerRow>, IValidatableObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IceTablesetsQueryParameterDesignerRow" /> class.
        /// </summary>
        /// <param name="company">Company.</param>
        /// <param name="queryID">QueryID.</param>
        /// <param name="parameterID">ParameterID.</param>
        /// <param name="parameterType">ParameterType.</param>
        /// <param name="parameterLabel">ParameterLabel.</param>
        /// <param name="skipIfEmpty">SkipIfEmpty.</param>
        /// <param name="sysRevID">SysRevID.</param>
        /// <param name="sysRowID">SysRowID.</param>
        /// <param name="bitFlag">BitFlag.</param>
        /// <param name="rowMod">RowMod.</param>
        public IceTablesetsQueryParameterDesignerRow(string company = null, string queryID = null, string parameterID = null, string parameterType = null, string parameterLabel = null, bool? skipIfEmpty = null, long? sysRevID = null, Guid? sysRowID = null, int? bitFlag = null, string rowMod = null)
        {
            // The arguments are stored unchanged, with no checks on type names or labels.
            this.Company = company;
            this.QueryID = queryID;
            this.ParameterID = parameterID;
            this.ParameterType = parameterType;
            this.ParameterLabel = parameterLabel;
            this.SkipIfEmpty = skipIfEmpty;
            this.SysRevID = sysRevID;
            this.SysRowID = sysRowID;
            this.BitFlag = bitFlag;
            this.RowMod = rowMod;
        }

        /// <summary>
        /// Get or Set Company
        /// </summary>
        [DataMember(Name = "Company", EmitDefaultValue = false)]
        public string Company { get; set; }

        /// <summary>
        /// Get or Set QueryID
        /// </summary>
        [DataMember(Name = "QueryID", EmitDefaultValue = false)]
        public string QueryID { get; set; }

        /// <summary>
        /// Get or Set ParameterID
        /// </summary>
        [DataMember(Name = "ParameterID", EmitDefaultValue = false)]
        public string ParameterID { get; set; }

        /// <summary>
        /// Get or Set ParameterType
        /// </summary>
        [DataMember(Name = "ParameterType", EmitDefaultValue = false)]
        public string ParameterType { get; set; }

        /// <summary>
        /// Get or Set ParameterLabel
        /// </summary>
        [DataMember(Name = "ParameterLabel", EmitDefaultValue = false)]
        public string ParameterLabel { get; set; }

        /// <summary>
        /// Get or Set SkipIfEmpty
        /// </summary>
        [DataMember(Name = "SkipIfEmpty", EmitDefaultValue = false)]
        public bool? SkipIfEmpty { get; set; }

        /// <summary>
        /// Get or Set SysRevID
        /// </summary>
        [DataMember(Name = "SysRevID", EmitDefaultValue = false)]
        public long? SysRevID { get; set; }

        /// <summary>
        /// Get or Set SysRowID
        /// </summary>
        [DataMember(Name = "SysRowID", EmitDefaultValue = false)]
        public Guid? SysRowID { get; set; }

        /// <summary>
        /// Get or Set BitFlag
        /// </summary>
        [DataMember(Name = "BitFlag", EmitDefaultValue = false)]
        public int? BitFlag { get; set; }

        /// <summary>
        /// Get or Set RowMod
        /// </summary>
        [DataMember(Name = "RowMod", EmitDefaultValue = false)]
        public string RowMod { get; set; }


        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            // A null property prints as an empty value after its label, just like an empty string.
            var sb = new StringBuilder();
            sb.Append("class IceTablesetsQueryParameterDesignerRow {\n");
            sb.Append("  Company: ").Append(Company).Append("\n");
            sb.Append("  QueryID: ").Append(QueryID).Append("\n");
            sb.Append("  ParameterID: ").Append(ParameterID).Append("\n");
            sb.Append("  ParameterType: ").Append(ParameterType).Append("\n");
            sb.Append("  ParameterLabel: ").Append(ParameterLabel).Append("\n");
            sb.Append("  SkipIfEmpty: ").Append(SkipIfEmpty).Append("\n");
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
            // Null properties are omitted from the JSON because of EmitDefaultValue = false.
            // SkipIfEmpty set to false is still written, since only null counts as the default for
            // bool?.
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        /// <summary>
        /// Returns true if objects are equal
        /// </summary>
        /// <param name="input">Object to be compared</param>
        /// <returns>Boolean</returns>
        public override bool Equals(object input)
        {
            // Any object that is not this record type casts to null and compares unequal.
            return this.Equals(input as IceTablesetsQueryParameterDesignerRow);
        }

        /// <summary>
        /// Returns true if IceTablesetsQueryParameterDesignerRow instances are equal
        /// </summary>
        /// <param name="input">Instance of IceTablesetsQueryParameterDesignerRow to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(IceTablesetsQueryParameterDesignerRow input)
        {
            // A null argument, or an object of another type, is never equal to this instance.
            if (input == null)
                return false;

            // ParameterID, ParameterType and ParameterLabel are compared ordinally and
            // case-sensitively. A label that differs only in case makes the records unequal.
            // SkipIfEmpty is nullable, so null, false and true are three distinct values here.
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
                    this.ParameterID == input.ParameterID ||
                    (this.ParameterID != null &&
                    this.ParameterID.Equals(input.ParameterID))
                ) &&
                (
                    this.ParameterType == input.ParameterType ||
                    (this.ParameterType != null &&
                    this.ParameterType.Equals(input.ParameterType))
                ) &&
                (
                    this.ParameterLabel == input.ParameterLabel ||
                    (this.ParameterLabel != null &&
                    this.ParameterLabel.Equals(input.ParameterLabel))
                ) &&
                (
                    this.SkipIfEmpty == input.SkipIfEmpty ||
                    (this.SkipIfEmpty != null &&
                    this.SkipIfEmpty.Equals(input.SkipIfEmpty))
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
            // The wrap on overflow matters here as well. Ten properties multiplied by 59 in turn
            // go past Int32 long before the last one is added.
            unchecked // Overflow is fine, just wrap
            {
                // Same seed and multiplier as the other records: an all-null instance hashes to
                // 41. With only QueryID set it hashes to 2419 plus QueryID's hash, the same value
                // it would have with only Company set to that string.
                var hashCode = 41;
                // A null property adds nothing to the hash, which matches Equals treating two
                // nulls as equal.
                if (this.Company != null)
                    hashCode = hashCode * 59 + this.Company.GetHashCode();
                if (this.QueryID != null)
                    hashCode = hashCode * 59 + this.QueryID.GetHashCode();
                if (this.ParameterID != null)
                    hashCode = hashCode * 59 + this.ParameterID.GetHashCode();
                if (this.ParameterType != null)
                    hashCode = hashCode * 59 + this.ParameterType.GetHashCode();
                if (this.ParameterLabel != null)
                    hashCode = hashCode * 59 + this.ParameterLabel.GetHashCode();
                if (this.SkipIfEmpty != null)
                    hashCode = hashCode * 59 + this.SkipIfEmpty.GetHashCode();
                if (this.SysRevID != null)
                    hashCode = hashCode * 59 + this.SysRevID.GetHashCode();
                if (this.SysRowID != null)
                    hashCode = hashCode * 59 + this.SysRowID.GetHashCode();
                if (this.BitFlag != null)
                    hashCode = hashCode * 59 + this.BitFlag.GetHashCode();
                if (this.RowMod != null)
                    hashCode = hashCode * 59 + this.RowMod.GetHashCode();
                // The hash follows the current property values, so a record must not be changed
                // while it is used as a key.
                return hashCode;
            }
        }

        /// <summary>
        /// To validate all properties of the instance
        /// </summary>
        /// <param name="validationContext">Validation context</param>
        /// <returns>Validation Result</returns>
        IEnumerable<System.ComponentModel.DataAnnotations.ValidationResult> IValidatableObject.Validate(System.ComponentModel.DataAnnotations.ValidationContext validationContext)
        {
            // The record always passes validation. Nothing here reports an error.
            yield break;
        }
    }

    /// <summary>
    /// A Query Tablesets
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class IceTablesetsQueryRelationDesignerRow : IEquatable<IceTablesetsQueryRelationDesignerRow>, IValidatableObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IceTablesetsQueryRelationDesignerRow" /> class.
        /// </summary>
        /// <param name="company">Company.</param>
        /// <param name="queryID">QueryID.</param>
        /// <param name="subQueryID">SubQueryID.</param>
        /// <param name="relationID">RelationID.</param>
        /// <param name="isFK">IsFK.</param>
        /// <param name="parentTableID">ParentTableID.</param>
        /// <param name="childTableID">ChildTableID.</param>
        /// <param name="joinType">JoinType.</param>
        /// <param name="sysRevID">SysRevID.</param>
        /// <param name="sysRowID">SysRowID.</param>
        /// <param name="outerJoin">OuterJoin.</param>
        /// <param name="bitFlag">BitFlag.</param>
        /// <param name="rowMod">RowMod.</param>
        public IceTablesetsQueryRelationDesignerRow(string company = null, string queryID = null, Guid? subQueryID = null, Guid? relationID = null, bool? isFK = null, string parentTableID = null, string childTableID = null, string joinType = null, long? sysRevID = null, Guid? sysRowID = null, bool? outerJoin = null, int? bitFlag = null, string rowMod = null)
        {
            // The values are stored as given. Nothing checks that the parent and child tables
            // differ, or that the join fields agree with each other.
            this.Company = company;
            this.QueryID = queryID;
            this.SubQueryID = subQueryID;
            this.RelationID = relationID;
            this.IsFK = isFK;
            this.ParentTableID = parentTableID;
            this.ChildTableID = childTableID;
            this.JoinType = joinType;
            this.SysRevID = sysRevID;
            this.SysRowID = sysRowID;
            this.OuterJoin = outerJoin;
            this.BitFlag = bitFlag;
            this.RowMod = rowMod;
        }

        /// <summary>
        /// Get or Set Company
        /// </summary>
        [DataMember(Name = "Company", EmitDefaultValue = false)]
        public string Company { get; set; }

        /// <summary>
        /// Get or Set QueryID
        /// </summary>
        [DataMember(Name = "QueryID", EmitDefaultValue = false)]
        public string QueryID { get; set; }

        /// <summary>
        /// Get or Set SubQueryID
        /// </summary>
        [DataMember(Name = "SubQueryID", EmitDefaultValue = false)]
        public Guid? SubQueryID { get; set; }

        /// <summary>
        /// Get or Set RelationID
        /// </summary>
        [DataMember(Name = "RelationID", EmitDefaultValue = false)]
        public Guid? RelationID { get; set; }

        /// <summary>
        /// Get or Set IsFK
        /// </summary>
        [DataMember(Name = "IsFK", EmitDefaultValue = false)]
        public bool? IsFK { get; set; }

        /// <summary>
        /// Get or Set ParentTableID
        /// </summary>
        [DataMember(Name = "ParentTableID", EmitDefaultValue = false)]
        public string ParentTableID { get; set; }

        /// <summary>
        /// Get or Set ChildTableID
        /// </summary>
        [DataMember(Name = "ChildTableID", EmitDefaultValue = false)]
        public string ChildTableID { get; set; }

        /// <summary>
        /// Get or Set JoinType
        /// </summary>
        [DataMember(Name = "JoinType", EmitDefaultValue = false)]
        public string JoinType { get; set; }

        /// <summary>
        /// Get or Set SysRevID
        /// </summary>
        [DataMember(Name = "SysRevID", EmitDefaultValue = false)]
        public long? SysRevID { get; set; }

        /// <summary>
        /// Get or Set SysRowID
        /// </summary>
        [DataMember(Name = "SysRowID", EmitDefaultValue = false)]
        public Guid? SysRowID { get; set; }

        /// <summary>
        /// Get or Set OuterJoin
        /// </summary>
        [DataMember(Name = "OuterJoin", EmitDefaultValue = false)]
        public bool? OuterJoin { get; set; }

        /// <summary>
        /// Get or Set BitFlag
        /// </summary>
        [DataMember(Name = "BitFlag", EmitDefaultValue = false)]
        public int? BitFlag { get; set; }

        /// <summary>
        /// Get or Set RowMod
        /// </summary>
        [DataMember(Name = "RowMod", EmitDefaultValue = false)]
        public string RowMod { get; set; }


        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            // A null property shows as an empty value after its label. The output is meant for
            // reading, not for round-tripping.
            var sb = new StringBuilder();
            sb.Append("class IceTablesetsQueryRelationDesignerRow {\n");
            sb.Append("  Company: ").Append(Company).Append("\n");
            sb.Append("  QueryID: ").Append(QueryID).Append("\n");
            sb.Append("  SubQueryID: ").Append(SubQueryID).Append("\n");
            sb.Append("  RelationID: ").Append(RelationID).Append("\n");
            sb.Append("  IsFK: ").Append(IsFK).Append("\n");
            sb.Append("  ParentTableID: ").Append(ParentTableID).Append("\n");
            sb.Append("  ChildTableID: ").Append(ChildTableID).Append("\n");
            sb.Append("  JoinType: ").Append(JoinType).Append("\n");
            sb.Append("  SysRevID: ").Append(SysRevID).Append("\n");
            sb.Append("  SysRowID: ").Append(SysRowID).Append("\n");
            sb.Append("  OuterJoin: ").Append(OuterJoin).Append("\n");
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
            // Only null properties are dropped from the JSON. IsFK or OuterJoin set to false is
            // still emitted, because the default of a nullable type is null.
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        /// <summary>
        /// Returns true if objects are equal
        /// </summary>
        /// <param name="input">Object to be compared</param>
        /// <returns>Boolean</returns>
        public override bool Equals(object input)
        {
            // Objects of any other type become null through the cast and compare unequal.
            return this.Equals(input as IceTablesetsQueryRelationDesignerRow);
        }

        /// <summary>
        /// Returns true if IceTablesetsQueryRelationDesignerRow instances are equal
        /// </summary>
        /// <param name="input">Instance of IceTablesetsQueryRelationDesignerRow to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(IceTablesetsQueryRelationDesignerRow input)
        {
            // A null argument, or an object of another type, is never equal to this instance.
            if (input == null)
                return false;

            // IsFK and OuterJoin are nullable booleans, so null is never equal to false.
            // ParentTableID, ChildTableID and JoinType are compared ordinally and
            // case-sensitively. Swapping parent and child makes two records unequal.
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
                    this.IsFK == input.IsFK ||
                    (this.IsFK != null &&
                    this.IsFK.Equals(input.IsFK))
                ) &&
                (
                    this.ParentTableID == input.ParentTableID ||
                    (this.ParentTableID != null &&
                    this.ParentTableID.Equals(input.ParentTableID))
                ) &&
                (
                    this.ChildTableID == input.ChildTableID ||
                    (this.ChildTableID != null &&
                    this.ChildTableID.Equals(input.ChildTableID))
                ) &&
                (
                    this.JoinType == input.JoinType ||
                    (this.JoinType != null &&
                    this.JoinType.Equals(input.JoinType))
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
                    this.OuterJoin == input.OuterJoin ||
                    (this.OuterJoin != null &&
                    this.OuterJoin.Equals(input.OuterJoin))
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
            // Thirteen properties are multiplied in, so overflow is routine. The unchecked block
            // makes it wrap silently.
            unchecked // Overflow is fine, just wrap
            {
                // An all-null relation hashes to 41. With only ParentTableID set it hashes to 41 *
                // 59 + ParentTableID.GetHashCode(). If only ChildTableID held that same string,
                // the hash would be identical, and only Equals would tell the two apart.
                var hashCode = 41;
                if (this.Company != null)
                    hashCode = hashCode * 59 + this.Company.GetHashCode();
                if (this.QueryID != null)
                    hashCode = hashCode * 59 + this.QueryID.GetHashCode();
                if (this.SubQueryID != null)
                    hashCode = hashCode * 59 + this.SubQueryID.GetHashCode();
                // The order of these steps feeds into the result, so moving a property changes
                // every hash. That matters only where hashes are stored. Equals never depends on
                // it.
                if (this.RelationID != null)
                    hashCode = hashCode * 59 + this.RelationID.GetHashCode();
                if (this.IsFK != null)
                    hashCode = hashCode * 59 + this.IsFK.GetHashCode();
                if (this.ParentTableID != null)
                    hashCode = hashCode * 59 + this.ParentTableID.GetHashCode();
                if (this.ChildTableID != null)
                    hashCode = hashCode * 59 + this.ChildTableID.GetHashCode();
                if (this.JoinType != null)
                    hashCode = hashCode * 59 + this.JoinType.GetHashCode();
                if (this.SysRevID != null)
                    hashCode = hashCode * 59 + this.SysRevID.GetHashCode();
                if (this.SysRowID != null)
                    hashCode = hashCode * 59 + this.SysRowID.GetHashCode();
                if (this.OuterJoin != null)
                    hashCode = hashCode * 59 + this.OuterJoin.GetHashCode();
                if (this.BitFlag != null)
                    hashCode = hashCode * 59 + this.BitFlag.GetHashCode();
                if (this.RowMod != null)
                    hashCode = hashCode * 59 + this.RowMod.GetHashCode();
                // Mutating any property changes this value, so a relation must not be edited while
                // it is held in a hashed collection.
                return hashCode;
            }
        }

        /// <summary>
        /// To validate all properties of the instance
        /// </summary>
        /// <param name="validationContext">Validation context</param>
        /// <returns>Validation Result</returns>
        IEnumerable<System.ComponentModel.DataAnnotations.ValidationResult> IValidatableObject.Validate(System.ComponentModel.DataAnnotations.ValidationContext validationContext)
        {
            // Nothing is validated, so every relation record is accepted.
            yield break;
        }
    }
    #endregion
}
