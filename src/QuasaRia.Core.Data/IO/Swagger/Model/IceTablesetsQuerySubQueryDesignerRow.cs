/*
 * Holds one row describing a subquery of a query as a plain mutable data object exchanged as JSON,
 * with nineteen nullable properties filled through an all-optional constructor. Newtonsoft.Json
 * honours the DataContract and DataMember attributes, so ToJson writes each property under its
 * DataMember name and leaves out any property that is null. ToString builds a fixed multi-line
 * text dump of the same properties. Equals and GetHashCode both walk all nineteen in one order, so
 * rows with matching values compare equal and also hash alike. The IValidatableObject check yields
 * no results.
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
    /// IceTablesetsQuerySubQueryDesignerRow
    /// </summary>
    [DataContract]
    public partial class IceTablesetsQuerySubQueryDesignerRow : IEquatable<IceTablesetsQuerySubQueryDesignerRow>, IValidatableObject {

        /// <summary>
        /// Initializes a new instance of the <see cref="IceTablesetsQuerySubQueryDesignerRow" /> class.
        /// </summary>
        /// <param name="company">company.</param>
        /// <param name="queryID">queryID.</param>
        /// <param name="subQueryID">subQueryID.</param>
        /// <param name="name">name.</param>
        /// <param name="type">type.</param>
        /// <param name="seq">seq.</param>
        /// <param name="isUnion">isUnion.</param>
        /// <param name="leftP">leftP.</param>
        /// <param name="rightP">rightP.</param>
        /// <param name="selectListClause">selectListClause.</param>
        /// <param name="topRowExpr">topRowExpr.</param>
        /// <param name="topInPercent">topInPercent.</param>
        /// <param name="topWithTies">topWithTies.</param>
        /// <param name="sysRevID">sysRevID.</param>
        /// <param name="sysRowID">sysRowID.</param>
        /// <param name="orderByOffSet">orderByOffSet.</param>
        /// <param name="orderByFetch">orderByFetch.</param>
        /// <param name="bitFlag">bitFlag.</param>
        /// <param name="rowMod">rowMod.</param>
        public IceTablesetsQuerySubQueryDesignerRow(string company = null, string queryID = null, Guid? subQueryID = null, string name = null, string type = null, int? seq = null, bool? isUnion = null, string leftP = null, string rightP = null, string selectListClause = null, double? topRowExpr = null, bool? topInPercent = null, bool? topWithTies = null, long? sysRevID = null, Guid? sysRowID = null, string orderByOffSet = null, string orderByFetch = null, int? bitFlag = null, string rowMod = null) {
            // Every parameter defaults to null, so a call with no arguments gives a row whose
            // properties are all null; the public setters also let the properties be filled after
            // construction. Values are stored exactly as given with no range or format check, so
            // for example a negative Seq or an empty Company string is kept unchanged.
            Company = company;
            QueryID = queryID;
            SubQueryID = subQueryID;
            Name = name;
            Type = type;
            Seq = seq;
            IsUnion = isUnion;
            LeftP = leftP;
            RightP = rightP;
            SelectListClause = selectListClause;
            // TopRowExpr is the only floating-point field, and it is copied as given. NaN or
            // infinity therefore pass through here and show up later in Equals and ToString.
            TopRowExpr = topRowExpr;
            TopInPercent = topInPercent;
            TopWithTies = topWithTies;
            SysRevID = sysRevID;
            SysRowID = sysRowID;
            OrderByOffSet = orderByOffSet;
            OrderByFetch = orderByFetch;
            // BitFlag keeps the whole int as passed; no bits are masked or checked here.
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
        /// Gets or Sets Name
        /// </summary>
        [DataMember(Name="Name", EmitDefaultValue=false)]
        public string Name { get; set; }

        /// <summary>
        /// Gets or Sets Type
        /// </summary>
        [DataMember(Name="Type", EmitDefaultValue=false)]
        public string Type { get; set; }

        /// <summary>
        /// Gets or Sets Seq
        /// </summary>
        [DataMember(Name="Seq", EmitDefaultValue=false)]
        public int? Seq { get; set; }

        /// <summary>
        /// Gets or Sets IsUnion
        /// </summary>
        [DataMember(Name="IsUnion", EmitDefaultValue=false)]
        public bool? IsUnion { get; set; }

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
        /// Gets or Sets SelectListClause
        /// </summary>
        [DataMember(Name="SelectListClause", EmitDefaultValue=false)]
        public string SelectListClause { get; set; }

        /// <summary>
        /// Gets or Sets TopRowExpr
        /// </summary>
        [DataMember(Name="TopRowExpr", EmitDefaultValue=false)]
        public double? TopRowExpr { get; set; }

        /// <summary>
        /// Gets or Sets TopInPercent
        /// </summary>
        [DataMember(Name="TopInPercent", EmitDefaultValue=false)]
        public bool? TopInPercent { get; set; }

        /// <summary>
        /// Gets or Sets TopWithTies
        /// </summary>
        [DataMember(Name="TopWithTies", EmitDefaultValue=false)]
        public bool? TopWithTies { get; set; }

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
        /// Gets or Sets OrderByOffSet
        /// </summary>
        [DataMember(Name="OrderByOffSet", EmitDefaultValue=false)]
        public string OrderByOffSet { get; set; }

        /// <summary>
        /// Gets or Sets OrderByFetch
        /// </summary>
        [DataMember(Name="OrderByFetch", EmitDefaultValue=false)]
        public string OrderByFetch { get; set; }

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
            // Builds one line per property in declaration order, between a class header line and a
            // closing brace; each line is two spaces, the property name, a colon and the value. A
            // null property prints as nothing after the colon, because
            // StringBuilder.Append(object) appends nothing for null, so a null Name and an empty
            // Name give the same line.
            var sb = new StringBuilder();
            sb.Append("class IceTablesetsQuerySubQueryDesignerRow {\n");
            sb.Append("  Company: ").Append(Company).Append("\n");
            sb.Append("  QueryID: ").Append(QueryID).Append("\n");
            // Nullable values are boxed and printed through their own ToString. A Guid appears in
            // its hyphenated 36-character form and a bool as True or False.
            sb.Append("  SubQueryID: ").Append(SubQueryID).Append("\n");
            sb.Append("  Name: ").Append(Name).Append("\n");
            sb.Append("  Type: ").Append(Type).Append("\n");
            sb.Append("  Seq: ").Append(Seq).Append("\n");
            sb.Append("  IsUnion: ").Append(IsUnion).Append("\n");
            sb.Append("  LeftP: ").Append(LeftP).Append("\n");
            sb.Append("  RightP: ").Append(RightP).Append("\n");
            sb.Append("  SelectListClause: ").Append(SelectListClause).Append("\n");
            // The double is formatted with the current thread culture, so 2.5 prints as 2.5 or 2,5
            // depending on that culture; the text cannot be relied on for parsing back.
            sb.Append("  TopRowExpr: ").Append(TopRowExpr).Append("\n");
            sb.Append("  TopInPercent: ").Append(TopInPercent).Append("\n");
            sb.Append("  TopWithTies: ").Append(TopWithTies).Append("\n");
            sb.Append("  SysRevID: ").Append(SysRevID).Append("\n");
            sb.Append("  SysRowID: ").Append(SysRowID).Append("\n");
            sb.Append("  OrderByOffSet: ").Append(OrderByOffSet).Append("\n");
            sb.Append("  OrderByFetch: ").Append(OrderByFetch).Append("\n");
            sb.Append("  BitFlag: ").Append(BitFlag).Append("\n");
            sb.Append("  RowMod: ").Append(RowMod).Append("\n");
            // Every line, including this closing brace, ends with a bare \n whatever the
            // platform's line ending is.
            sb.Append("}\n");
            return sb.ToString();
        }
  
        /// <summary>
        /// Returns the JSON string presentation of the object
        /// </summary>
        /// <returns>JSON string presentation of the object</returns>
        public virtual string ToJson() {
            // Json.NET reads the DataMember attributes here, so property names come out exactly as
            // their Name values, and null properties are left out rather than written as null.
            // Formatting.Indented spreads the object over several lines. Being virtual, it can be
            // overridden by a derived class.
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        /// <summary>
        /// Returns true if objects are equal
        /// </summary>
        /// <param name="input">Object to be compared</param>
        /// <returns>Boolean</returns>
        public override bool Equals(object input) {
            // The as cast turns any argument that is not this type or a subclass of it, including
            // null, into null. The typed overload then answers that null with false.
            return this.Equals(input as IceTablesetsQuerySubQueryDesignerRow);
        }

        /// <summary>
        /// Returns true if IceTablesetsQuerySubQueryDesignerRow instances are equal
        /// </summary>
        /// <param name="input">Instance of IceTablesetsQuerySubQueryDesignerRow to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(IceTablesetsQuerySubQueryDesignerRow input) {
            // A null argument is never equal, and this check keeps the property comparisons below
            // from dereferencing input.
            if (input == null)
                return false;

            // Compares the nineteen properties in turn and stops at the first mismatch. A pair
            // matches when == holds, which covers two nulls and equal strings; string comparison
            // is ordinal and case-sensitive, so "abc" and "ABC" differ. A pair also matches when
            // the left value is set and its Equals accepts the right one. That second test matters
            // for TopRowExpr: with both values NaN, == is false but Double.Equals reports true, so
            // two rows holding NaN there still compare equal.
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
                    this.Name == input.Name ||
                    (this.Name != null &&
                    this.Name.Equals(input.Name))
                ) && 
                (
                    this.Type == input.Type ||
                    (this.Type != null &&
                    this.Type.Equals(input.Type))
                ) && 
                (
                    this.Seq == input.Seq ||
                    (this.Seq != null &&
                    this.Seq.Equals(input.Seq))
                ) && 
                (
                    this.IsUnion == input.IsUnion ||
                    (this.IsUnion != null &&
                    this.IsUnion.Equals(input.IsUnion))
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
                    this.SelectListClause == input.SelectListClause ||
                    (this.SelectListClause != null &&
                    this.SelectListClause.Equals(input.SelectListClause))
                ) && 
                (
                    this.TopRowExpr == input.TopRowExpr ||
                    (this.TopRowExpr != null &&
                    this.TopRowExpr.Equals(input.TopRowExpr))
                ) && 
                (
                    this.TopInPercent == input.TopInPercent ||
                    (this.TopInPercent != null &&
                    this.TopInPercent.Equals(input.TopInPercent))
                ) && 
                (
                    this.TopWithTies == input.TopWithTies ||
                    (this.TopWithTies != null &&
                    this.TopWithTies.Equals(input.TopWithTies))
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
                    this.OrderByOffSet == input.OrderByOffSet ||
                    (this.OrderByOffSet != null &&
                    this.OrderByOffSet.Equals(input.OrderByOffSet))
                ) && 
                (
                    this.OrderByFetch == input.OrderByFetch ||
                    (this.OrderByFetch != null &&
                    this.OrderByFetch.Equals(input.OrderByFetch))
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
            // Wrapping also applies when the project enables checked arithmetic, because the
            // unchecked block overrides that setting for the multiply-and-add steps below.
            unchecked // Overflow is fine, just wrap
            {
                // Starts from 41. For each set property, it multiplies the running value by 59 and
                // adds that property's hash, in the same order as Equals. With only Company set
                // and its hash h, the result is 41 * 59 + h = 2419 + h; with every property null
                // it is 41.
                int hashCode = 41;
                // A null property is skipped outright rather than folded in as zero, so no
                // multiply happens for it. A row with only Company = "x" and another with only
                // QueryID = "x" therefore get the same hash, and Equals has to tell them apart.
                if (this.Company != null)
                    hashCode = hashCode * 59 + this.Company.GetHashCode();
                if (this.QueryID != null)
                    hashCode = hashCode * 59 + this.QueryID.GetHashCode();
                if (this.SubQueryID != null)
                    hashCode = hashCode * 59 + this.SubQueryID.GetHashCode();
                if (this.Name != null)
                    hashCode = hashCode * 59 + this.Name.GetHashCode();
                if (this.Type != null)
                    hashCode = hashCode * 59 + this.Type.GetHashCode();
                // A set int? hashes as the int itself, so Seq = 7 adds 7 after the multiply by 59.
                if (this.Seq != null)
                    hashCode = hashCode * 59 + this.Seq.GetHashCode();
                // A set bool adds 1 for true and 0 for false. A false IsUnion still changes the
                // result through the multiply by 59, while a null one leaves it untouched.
                if (this.IsUnion != null)
                    hashCode = hashCode * 59 + this.IsUnion.GetHashCode();
                if (this.LeftP != null)
                    hashCode = hashCode * 59 + this.LeftP.GetHashCode();
                if (this.RightP != null)
                    hashCode = hashCode * 59 + this.RightP.GetHashCode();
                if (this.SelectListClause != null)
                    hashCode = hashCode * 59 + this.SelectListClause.GetHashCode();
                if (this.TopRowExpr != null)
                    hashCode = hashCode * 59 + this.TopRowExpr.GetHashCode();
                if (this.TopInPercent != null)
                    hashCode = hashCode * 59 + this.TopInPercent.GetHashCode();
                if (this.TopWithTies != null)
                    hashCode = hashCode * 59 + this.TopWithTies.GetHashCode();
                if (this.SysRevID != null)
                    hashCode = hashCode * 59 + this.SysRevID.GetHashCode();
                if (this.SysRowID != null)
                    hashCode = hashCode * 59 + this.SysRowID.GetHashCode();
                if (this.OrderByOffSet != null)
                    hashCode = hashCode * 59 + this.OrderByOffSet.GetHashCode();
                if (this.OrderByFetch != null)
                    hashCode = hashCode * 59 + this.OrderByFetch.GetHashCode();
                if (this.BitFlag != null)
                    hashCode = hashCode * 59 + this.BitFlag.GetHashCode();
                if (this.RowMod != null)
                    hashCode = hashCode * 59 + this.RowMod.GetHashCode();
                // Every property is settable. If one is changed after the row has been put in a
                // HashSet or used as a Dictionary key, this value changes too, and the row can
                // then no longer be found there.
                return hashCode;
            }
        }

        /// <summary>
        /// To validate all properties of the instance
        /// </summary>
        /// <param name="validationContext">Validation context</param>
        /// <returns>Validation Result</returns>
        IEnumerable<System.ComponentModel.DataAnnotations.ValidationResult> IValidatableObject.Validate(ValidationContext validationContext) {
            // Implemented explicitly, so it is reached only through an IValidatableObject
            // reference, such as the one Validator uses. Because of yield break it returns an
            // empty sequence, so no combination of property values, all-null included, produces an
            // error from this method.
            yield break;
        }
    }

}
