using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace IO.Swagger.Model
{
    /// <summary>
    /// Describes a design time BAQ.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class IceTablesetsDynamicQueryDesignerRow : IEquatable<IceTablesetsDynamicQueryDesignerRow>, IValidatableObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IceTablesetsDynamicQueryDesignerRow" /> class.
        /// </summary>
        /// <param name="company">Company (required).</param>
        /// <param name="queryID">Query ID matches Query element attribute ID. (required).</param>
        /// <param name="authorID">User Name of BAQ Author. (required).</param>
        /// <param name="description">BAQ Description. (required).</param>
        /// <param name="displayPhrase">Display Phrase that can be used for the name.. (required).</param>
        /// <param name="isShared">Indicates if the BAQ is shared between companies.. (required).</param>
        /// <param name="version">BAQ Version. (required).</param>
        /// <param name="cGCCode">Company Group Code.. (required).</param>
        /// <param name="xCompany">Cross Company.. (required).</param>
        /// <param name="glbCompany">Global Company Flag.. (required).</param>
        /// <param name="updatable">Returned BAQ is Updateable.. (required).</param>
        /// <param name="extQuery">External Query?.</param>
        /// <param name="extDatasourceName">External DataSource Name. (required).</param>
        /// <param name="systemFlag">Flag to determine if the BAQ is a system BAQ. (required).</param>
        /// <param name="extension">Indicates extension status.. (required).</param>
        /// <param name="sysRevID">Sequence Identifier. (required).</param>
        /// <param name="sysRowID">Row unique identifer. (required).</param>
        /// <param name="secCode">Group ID (Security). (required).</param>
        /// <param name="useLiveDB">The query should be run against the LiveDB instead of the self.  Note that the configuration also needs to be set up for the LiveDB to use.. (required).</param>
        /// <param name="comment">Comments for the BAQ.</param>
        /// <param name="bPMUpdateOnly">Indicator that this query should only be used for BPM updates.  Use this in conjunction with Secure flag if the BPM feature should be limited to users.</param>
        /// <param name="allCompanies">Indicates whether the query selects data from all companies.. (required).</param>
        /// <param name="bitFlag">A bit flag to manage implementation details.. (required).</param>
        /// <param name="rowMod">Common modification item to internal system.. (required).</param>
        public IceTablesetsDynamicQueryDesignerRow(string company = default(string), string queryID = default(string), string authorID = default(string), string description = default(string), string displayPhrase = default(string), bool? isShared = default(bool?), string version = default(string), string cGCCode = default(string), bool? xCompany = default(bool?), string glbCompany = default(string), bool? updatable = default(bool?), bool? extQuery = default(bool?), string extDatasourceName = default(string), bool? systemFlag = default(bool?), string extension = default(string), long? sysRevID = default(long?), System.Guid? sysRowID = default(System.Guid?), string secCode = default(string), bool? useLiveDB = default(bool?), string comment = default(string), bool? bPMUpdateOnly = default(bool?), bool? allCompanies = default(bool?), int? bitFlag = default(int?), string rowMod = default(string))
        {
            // Parameters are copied to the properties as given, with no checks. Every parameter
            // defaults to null, so a fields marked required in the docs can still be null after
            // construction.
            this.Company = company;
            this.QueryID = queryID;
            this.AuthorID = authorID;
            this.Description = description;
            this.DisplayPhrase = displayPhrase;
            this.IsShared = isShared;
            this.Version = version;
            this.CGCCode = cGCCode;
            this.XCompany = xCompany;
            this.GlbCompany = glbCompany;
            this.Updatable = updatable;
            this.ExtQuery = extQuery;
            this.ExtDatasourceName = extDatasourceName;
            this.SystemFlag = systemFlag;
            this.Extension = extension;
            this.SysRevID = sysRevID;
            // A null SysRowID is left out of JSON and contributes nothing to the hash. It is not
            // the same as Guid.Empty, which is serialized and compared as a value.
            this.SysRowID = sysRowID;
            this.SecCode = secCode;
            this.UseLiveDB = useLiveDB;
            this.Comment = comment;
            this.BPMUpdateOnly = bPMUpdateOnly;
            this.AllCompanies = allCompanies;
            // BitFlag is kept as a raw int. Equality and hashing compare the whole value, not
            // single bits.
            this.BitFlag = bitFlag;
            // RowMod is stored as given and takes part in equality. A row with only RowMod changed
            // is not equal to the original.
            this.RowMod = rowMod;
        }

        /// <summary>
        /// Company
        /// </summary>
        /// <value>Company</value>
        [System.Runtime.Serialization.DataMember(Name = "Company", EmitDefaultValue = false)]
        public string Company { get; set; }

        /// <summary>
        /// Query ID matches Query element attribute ID.
        /// </summary>
        /// <value>Query ID matches Query element attribute ID.</value>
        [System.Runtime.Serialization.DataMember(Name = "QueryID", EmitDefaultValue = false)]
        public string QueryID { get; set; }

        /// <summary>
        /// User Name of BAQ Author.
        /// </summary>
        /// <value>User Name of BAQ Author.</value>
        [System.Runtime.Serialization.DataMember(Name = "AuthorID", EmitDefaultValue = false)]
        public string AuthorID { get; set; }

        /// <summary>
        /// BAQ Description.
        /// </summary>
        /// <value>BAQ Description.</value>
        [System.Runtime.Serialization.DataMember(Name = "Description", EmitDefaultValue = false)]
        public string Description { get; set; }

        /// <summary>
        /// Display Phrase that can be used for the name.
        /// </summary>
        /// <value>Display Phrase that can be used for the name.</value>
        [System.Runtime.Serialization.DataMember(Name = "DisplayPhrase", EmitDefaultValue = false)]
        public string DisplayPhrase { get; set; }

        /// <summary>
        /// Indicates if the BAQ is shared between companies.
        /// </summary>
        /// <value>Indicates if the BAQ is shared between companies.</value>
        [System.Runtime.Serialization.DataMember(Name = "IsShared", EmitDefaultValue = false)]
        public bool? IsShared { get; set; }

        /// <summary>
        /// BAQ Version.
        /// </summary>
        /// <value>BAQ Version.</value>
        [System.Runtime.Serialization.DataMember(Name = "Version", EmitDefaultValue = false)]
        public string Version { get; set; }

        /// <summary>
        /// Company Group Code.
        /// </summary>
        /// <value>Company Group Code.</value>
        [System.Runtime.Serialization.DataMember(Name = "CGCCode", EmitDefaultValue = false)]
        public string CGCCode { get; set; }

        /// <summary>
        /// Cross Company.
        /// </summary>
        /// <value>Cross Company.</value>
        [System.Runtime.Serialization.DataMember(Name = "XCompany", EmitDefaultValue = false)]
        public bool? XCompany { get; set; }

        /// <summary>
        /// Global Company Flag.
        /// </summary>
        /// <value>Global Company Flag.</value>
        [System.Runtime.Serialization.DataMember(Name = "GlbCompany", EmitDefaultValue = false)]
        public string GlbCompany { get; set; }

        /// <summary>
        /// Returned BAQ is Updateable.
        /// </summary>
        /// <value>Returned BAQ is Updateable.</value>
        [System.Runtime.Serialization.DataMember(Name = "Updatable", EmitDefaultValue = false)]
        public bool? Updatable { get; set; }

        /// <summary>
        /// External Query?
        /// </summary>
        /// <value>External Query?</value>
        [System.Runtime.Serialization.DataMember(Name = "ExtQuery", EmitDefaultValue = false)]
        public bool? ExtQuery { get; set; }

        /// <summary>
        /// External DataSource Name
        /// </summary>
        /// <value>External DataSource Name</value>
        [System.Runtime.Serialization.DataMember(Name = "ExtDatasourceName", EmitDefaultValue = false)]
        public string ExtDatasourceName { get; set; }

        /// <summary>
        /// Flag to determine if the BAQ is a system BAQ.
        /// </summary>
        /// <value>Flag to determine if the BAQ is a system BAQ.</value>
        [System.Runtime.Serialization.DataMember(Name = "SystemFlag", EmitDefaultValue = false)]
        public bool? SystemFlag { get; set; }

        /// <summary>
        /// Indicates extension status.
        /// </summary>
        /// <value>Indicates extension status.</value>
        [System.Runtime.Serialization.DataMember(Name = "Extension", EmitDefaultValue = false)]
        public string Extension { get; set; }

        /// <summary>
        /// Sequence Identifier.
        /// </summary>
        /// <value>Sequence Identifier.</value>
        [System.Runtime.Serialization.DataMember(Name = "SysRevID", EmitDefaultValue = false)]
        public long? SysRevID { get; set; }

        /// <summary>
        /// Row unique identifer.
        /// </summary>
        /// <value>Row unique identifer.</value>
        [System.Runtime.Serialization.DataMember(Name = "SysRowID", EmitDefaultValue = false)]
        public System.Guid? SysRowID { get; set; }

        /// <summary>
        /// Group ID (Security).
        /// </summary>
        /// <value>Group ID (Security).</value>
        [System.Runtime.Serialization.DataMember(Name = "SecCode", EmitDefaultValue = false)]
        public string SecCode { get; set; }

        /// <summary>
        /// The query should be run against the LiveDB instead of the self.  Note that the configuration also needs to be set up for the LiveDB to use.
        /// </summary>
        /// <value>The query should be run against the LiveDB instead of the self.  Note that the configuration also needs to be set up for the LiveDB to use.</value>
        [System.Runtime.Serialization.DataMember(Name = "UseLiveDB", EmitDefaultValue = false)]
        public bool? UseLiveDB { get; set; }

        /// <summary>
        /// Comments for the BAQ
        /// </summary>
        /// <value>Comments for the BAQ</value>
        [System.Runtime.Serialization.DataMember(Name = "Comment", EmitDefaultValue = false)]
        public string Comment { get; set; }

        /// <summary>
        /// Indicator that this query should only be used for BPM updates.  Use this in conjunction with Secure flag if the BPM feature should be limited to users
        /// </summary>
        /// <value>Indicator that this query should only be used for BPM updates.  Use this in conjunction with Secure flag if the BPM feature should be limited to users</value>
        [System.Runtime.Serialization.DataMember(Name = "BPMUpdateOnly", EmitDefaultValue = false)]
        public bool? BPMUpdateOnly { get; set; }

        /// <summary>
        /// Indicates whether the query selects data from all companies.
        /// </summary>
        /// <value>Indicates whether the query selects data from all companies.</value>
        [System.Runtime.Serialization.DataMember(Name = "AllCompanies", EmitDefaultValue = false)]
        public bool? AllCompanies { get; set; }

        /// <summary>
        /// A bit flag to manage implementation details.
        /// </summary>
        /// <value>A bit flag to manage implementation details.</value>
        [System.Runtime.Serialization.DataMember(Name = "BitFlag", EmitDefaultValue = false)]
        public int? BitFlag { get; set; }

        /// <summary>
        /// Common modification item to internal system.
        /// </summary>
        /// <value>Common modification item to internal system.</value>
        [System.Runtime.Serialization.DataMember(Name = "RowMod", EmitDefaultValue = false)]
        public string RowMod { get; set; }

        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            // Each line is "  Name: value" ended by "\n", not Environment.NewLine. A null string
            // or an empty nullable appends nothing, so a missing value shows as "Name: " with
            // nothing after it. Bool values print as True or False, and the Guid prints in its
            // default hyphenated form.
            var sb = new System.Text.StringBuilder();
            // The header names the class literally, so renaming the class does not change this
            // text.
            sb.Append("class IceTablesetsDynamicQueryDesignerRow {\n");
            sb.Append("  Company: ").Append(Company).Append("\n");
            sb.Append("  QueryID: ").Append(QueryID).Append("\n");
            sb.Append("  AuthorID: ").Append(AuthorID).Append("\n");
            sb.Append("  Description: ").Append(Description).Append("\n");
            sb.Append("  DisplayPhrase: ").Append(DisplayPhrase).Append("\n");
            sb.Append("  IsShared: ").Append(IsShared).Append("\n");
            sb.Append("  Version: ").Append(Version).Append("\n");
            sb.Append("  CGCCode: ").Append(CGCCode).Append("\n");
            sb.Append("  XCompany: ").Append(XCompany).Append("\n");
            sb.Append("  GlbCompany: ").Append(GlbCompany).Append("\n");
            sb.Append("  Updatable: ").Append(Updatable).Append("\n");
            sb.Append("  ExtQuery: ").Append(ExtQuery).Append("\n");
            sb.Append("  ExtDatasourceName: ").Append(ExtDatasourceName).Append("\n");
            sb.Append("  SystemFlag: ").Append(SystemFlag).Append("\n");
            sb.Append("  Extension: ").Append(Extension).Append("\n");
            sb.Append("  SysRevID: ").Append(SysRevID).Append("\n");
            sb.Append("  SysRowID: ").Append(SysRowID).Append("\n");
            sb.Append("  SecCode: ").Append(SecCode).Append("\n");
            sb.Append("  UseLiveDB: ").Append(UseLiveDB).Append("\n");
            sb.Append("  Comment: ").Append(Comment).Append("\n");
            sb.Append("  BPMUpdateOnly: ").Append(BPMUpdateOnly).Append("\n");
            sb.Append("  AllCompanies: ").Append(AllCompanies).Append("\n");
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
            // Because the class carries DataContract, Newtonsoft.Json serializes only the
            // DataMember properties and uses their Name values as JSON keys. EmitDefaultValue =
            // false makes it leave out every property that is null. A row built with no arguments
            // therefore serializes to an empty object. Output is indented, so the text is
            // multi-line.
            return Newtonsoft.Json.JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented);
        }

        /// <summary>
        /// Returns true if objects are equal
        /// </summary>
        /// <param name="input">Object to be compared</param>
        /// <returns>Boolean</returns>
        public override bool Equals(object input)
        {
            // A null argument or an object of another type gives null here, and the typed overload
            // returns false for it. Subclass instances still cast and are compared field by field.
            return this.Equals(input as IceTablesetsDynamicQueryDesignerRow);
        }

        /// <summary>
        /// Returns true if IceTablesetsDynamicQueryDesignerRow instances are equal
        /// </summary>
        /// <param name="input">Instance of IceTablesetsDynamicQueryDesignerRow to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(IceTablesetsDynamicQueryDesignerRow input)
        {
            // Null is never equal to an instance. Two references to the same instance still go
            // through every field comparison below.
            if (input == null)
                return false;

            // Every field takes part, and the checks stop at the first mismatch. Both sides null
            // counts as equal, while null on one side only does not. String fields compare
            // ordinally and are case-sensitive, so "ABC" and "abc" differ. A field added to the
            // class must also be added here and to GetHashCode, or equal rows could hash
            // differently.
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
                    this.AuthorID == input.AuthorID ||
                    (this.AuthorID != null &&
                    this.AuthorID.Equals(input.AuthorID))
                ) &&
                (
                    this.Description == input.Description ||
                    (this.Description != null &&
                    this.Description.Equals(input.Description))
                ) &&
                (
                    this.DisplayPhrase == input.DisplayPhrase ||
                    (this.DisplayPhrase != null &&
                    this.DisplayPhrase.Equals(input.DisplayPhrase))
                ) &&
                (
                    this.IsShared == input.IsShared ||
                    (this.IsShared != null &&
                    this.IsShared.Equals(input.IsShared))
                ) &&
                (
                    this.Version == input.Version ||
                    (this.Version != null &&
                    this.Version.Equals(input.Version))
                ) &&
                (
                    this.CGCCode == input.CGCCode ||
                    (this.CGCCode != null &&
                    this.CGCCode.Equals(input.CGCCode))
                ) &&
                (
                    this.XCompany == input.XCompany ||
                    (this.XCompany != null &&
                    this.XCompany.Equals(input.XCompany))
                ) &&
                (
                    this.GlbCompany == input.GlbCompany ||
                    (this.GlbCompany != null &&
                    this.GlbCompany.Equals(input.GlbCompany))
                ) &&
                (
                    this.Updatable == input.Updatable ||
                    (this.Updatable != null &&
                    this.Updatable.Equals(input.Updatable))
                ) &&
                (
                    this.ExtQuery == input.ExtQuery ||
                    (this.ExtQuery != null &&
                    this.ExtQuery.Equals(input.ExtQuery))
                ) &&
                (
                    this.ExtDatasourceName == input.ExtDatasourceName ||
                    (this.ExtDatasourceName != null &&
                    this.ExtDatasourceName.Equals(input.ExtDatasourceName))
                ) &&
                (
                    this.SystemFlag == input.SystemFlag ||
                    (this.SystemFlag != null &&
                    this.SystemFlag.Equals(input.SystemFlag))
                ) &&
                (
                    this.Extension == input.Extension ||
                    (this.Extension != null &&
                    this.Extension.Equals(input.Extension))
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
                    this.SecCode == input.SecCode ||
                    (this.SecCode != null &&
                    this.SecCode.Equals(input.SecCode))
                ) &&
                (
                    this.UseLiveDB == input.UseLiveDB ||
                    (this.UseLiveDB != null &&
                    this.UseLiveDB.Equals(input.UseLiveDB))
                ) &&
                (
                    this.Comment == input.Comment ||
                    (this.Comment != null &&
                    this.Comment.Equals(input.Comment))
                ) &&
                (
                    this.BPMUpdateOnly == input.BPMUpdateOnly ||
                    (this.BPMUpdateOnly != null &&
                    this.BPMUpdateOnly.Equals(input.BPMUpdateOnly))
                ) &&
                (
                    this.AllCompanies == input.AllCompanies ||
                    (this.AllCompanies != null &&
                    this.AllCompanies.Equals(input.AllCompanies))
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
            // Multiplying by 59 overflows int after a few fields. Unchecked lets the result wrap
            // instead of throwing OverflowException under a checked build.
            unchecked // Overflow is fine, just wrap
            {
                // Start at 41, and for each non-null field compute hash = hash * 59 + fieldHash,
                // in declaration order. With only Company set to a value whose hash is h, the
                // result is 41 * 59 + h = 2419 + h. A null field adds nothing and does not
                // multiply either. Rows that differ only in which fields are null can therefore
                // collide, which equality still separates. String hashes can change between
                // processes, so this value must not be stored or sent.
                int hashCode = 41;
                // Null fields are skipped rather than hashed as zero, so an all-null row hashes to
                // exactly 41.
                if (this.Company != null)
                    hashCode = hashCode * 59 + this.Company.GetHashCode();
                if (this.QueryID != null)
                    hashCode = hashCode * 59 + this.QueryID.GetHashCode();
                if (this.AuthorID != null)
                    hashCode = hashCode * 59 + this.AuthorID.GetHashCode();
                if (this.Description != null)
                    hashCode = hashCode * 59 + this.Description.GetHashCode();
                if (this.DisplayPhrase != null)
                    hashCode = hashCode * 59 + this.DisplayPhrase.GetHashCode();
                if (this.IsShared != null)
                    hashCode = hashCode * 59 + this.IsShared.GetHashCode();
                if (this.Version != null)
                    hashCode = hashCode * 59 + this.Version.GetHashCode();
                if (this.CGCCode != null)
                    hashCode = hashCode * 59 + this.CGCCode.GetHashCode();
                if (this.XCompany != null)
                    hashCode = hashCode * 59 + this.XCompany.GetHashCode();
                if (this.GlbCompany != null)
                    hashCode = hashCode * 59 + this.GlbCompany.GetHashCode();
                if (this.Updatable != null)
                    hashCode = hashCode * 59 + this.Updatable.GetHashCode();
                if (this.ExtQuery != null)
                    hashCode = hashCode * 59 + this.ExtQuery.GetHashCode();
                if (this.ExtDatasourceName != null)
                    hashCode = hashCode * 59 + this.ExtDatasourceName.GetHashCode();
                if (this.SystemFlag != null)
                    hashCode = hashCode * 59 + this.SystemFlag.GetHashCode();
                if (this.Extension != null)
                    hashCode = hashCode * 59 + this.Extension.GetHashCode();
                if (this.SysRevID != null)
                    hashCode = hashCode * 59 + this.SysRevID.GetHashCode();
                if (this.SysRowID != null)
                    hashCode = hashCode * 59 + this.SysRowID.GetHashCode();
                if (this.SecCode != null)
                    hashCode = hashCode * 59 + this.SecCode.GetHashCode();
                if (this.UseLiveDB != null)
                    hashCode = hashCode * 59 + this.UseLiveDB.GetHashCode();
                if (this.Comment != null)
                    hashCode = hashCode * 59 + this.Comment.GetHashCode();
                if (this.BPMUpdateOnly != null)
                    hashCode = hashCode * 59 + this.BPMUpdateOnly.GetHashCode();
                if (this.AllCompanies != null)
                    hashCode = hashCode * 59 + this.AllCompanies.GetHashCode();
                if (this.BitFlag != null)
                    hashCode = hashCode * 59 + this.BitFlag.GetHashCode();
                // The last field is folded in as well, so appending a field here changes the hash
                // of every row where that field is set.
                if (this.RowMod != null)
                    hashCode = hashCode * 59 + this.RowMod.GetHashCode();
                // Properties are settable, so the hash follows the current values. A row used as a
                // dictionary key or in a HashSet must not be changed while it is stored there.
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
            // No rule is checked, so DataAnnotations validation always reports this row as valid.
            // Null values and empty strings pass.
            yield break;
        }
    }

    /// <summary>
    /// The control to configure filtering on a BAQ.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class IceTablesetsQueryCtrlDesignerRow : IEquatable<IceTablesetsQueryCtrlDesignerRow>, IValidatableObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IceTablesetsQueryCtrlDesignerRow" /> class.
        /// </summary>
        /// <param name="company">Company (required).</param>
        /// <param name="queryID">Query ID matches Query element ID. (required).</param>
        /// <param name="controlID">Control ID matches Query Control element ID. (required).</param>
        /// <param name="dataSource">The Data Source for the control. (required).</param>
        /// <param name="dataType">The Data Type. (required).</param>
        /// <param name="fieldFormat">The format used to display the data in the field.. (required).</param>
        /// <param name="isMandatory">Indicates that this control value has to be specified by the user if set to true.. (required).</param>
        /// <param name="defaultValue">Stored version of the default value to be displayed when the report launches. (required).</param>
        /// <param name="controlType">Control Type. (required).</param>
        /// <param name="sourceType">Source Type. (required).</param>
        /// <param name="listSource">List Source.</param>
        /// <param name="displayColumn">Display Column.</param>
        /// <param name="valueColumn">Value Column.</param>
        /// <param name="sysRevID">Sequence Identifier. (required).</param>
        /// <param name="sysRowID">Row unique identifier. (required).</param>
        /// <param name="seq">Sequence number.. (required).</param>
        /// <param name="bitFlag">A bit flag to manage implementation details.. (required).</param>
        /// <param name="rowMod">Common modification item to internal system.. (required).</param>
        public IceTablesetsQueryCtrlDesignerRow(string company = default(string), string queryID = default(string), string controlID = default(string), string dataSource = default(string), string dataType = default(string), string fieldFormat = default(string), bool? isMandatory = default(bool?), string defaultValue = default(string), string controlType = default(string), int? sourceType = default(int?), string listSource = default(string), string displayColumn = default(string), string valueColumn = default(string), long? sysRevID = default(long?), System.Guid? sysRowID = default(System.Guid?), int? seq = default(int?), int? bitFlag = default(int?), string rowMod = default(string))
        {
            // Arguments are stored unchecked. Any of them, including those the docs mark required,
            // may be null here.
            this.Company = company;
            this.QueryID = queryID;
            this.ControlID = controlID;
            this.DataSource = dataSource;
            this.DataType = dataType;
            this.FieldFormat = fieldFormat;
            this.IsMandatory = isMandatory;
            this.DefaultValue = defaultValue;
            this.ControlType = controlType;
            // SourceType is an int while ControlType is a string. They are stored as given, with
            // no mapping between them.
            this.SourceType = sourceType;
            this.ListSource = listSource;
            this.DisplayColumn = displayColumn;
            this.ValueColumn = valueColumn;
            this.SysRevID = sysRevID;
            // Null and Guid.Empty are different here. Null is omitted from JSON, while Guid.Empty
            // is written out.
            this.SysRowID = sysRowID;
            // Seq is stored as given. Nothing here keeps it unique or ordered among the controls
            // of a query.
            this.Seq = seq;
            // BitFlag is compared and hashed as a whole int, so any bit that differs makes two
            // rows unequal.
            this.BitFlag = bitFlag;
            // RowMod takes part in Equals and GetHashCode like any other field.
            this.RowMod = rowMod;
        }

        /// <summary>
        /// Company
        /// </summary>
        /// <value>Company</value>
        [System.Runtime.Serialization.DataMember(Name = "Company", EmitDefaultValue = false)]
        public string Company { get; set; }

        /// <summary>
        /// Query ID matches Query element ID.
        /// </summary>
        /// <value>Query ID matches Query element ID.</value>
        [System.Runtime.Serialization.DataMember(Name = "QueryID", EmitDefaultValue = false)]
        public string QueryID { get; set; }

        /// <summary>
        /// Control ID matches Query Control element ID.
        /// </summary>
        /// <value>Control ID matches Query Control element ID.</value>
        [System.Runtime.Serialization.DataMember(Name = "ControlID", EmitDefaultValue = false)]
        public string ControlID { get; set; }

        /// <summary>
        /// The Data Source for the control.
        /// </summary>
        /// <value>The Data Source for the control.</value>
        [System.Runtime.Serialization.DataMember(Name = "DataSource", EmitDefaultValue = false)]
        public string DataSource { get; set; }

        /// <summary>
        /// The Data Type.
        /// </summary>
        /// <value>The Data Type.</value>
        [System.Runtime.Serialization.DataMember(Name = "DataType", EmitDefaultValue = false)]
        public string DataType { get; set; }

        /// <summary>
        /// The format used to display the data in the field.
        /// </summary>
        /// <value>The format used to display the data in the field.</value>
        [System.Runtime.Serialization.DataMember(Name = "FieldFormat", EmitDefaultValue = false)]
        public string FieldFormat { get; set; }

        /// <summary>
        /// Indicates that this control value has to be specified by the user if set to true.
        /// </summary>
        /// <value>Indicates that this control value has to be specified by the user if set to true.</value>
        [System.Runtime.Serialization.DataMember(Name = "IsMandatory", EmitDefaultValue = false)]
        public bool? IsMandatory { get; set; }

        /// <summary>
        /// Stored version of the default value to be displayed when the report launches
        /// </summary>
        /// <value>Stored version of the default value to be displayed when the report launches</value>
        [System.Runtime.Serialization.DataMember(Name = "DefaultValue", EmitDefaultValue = false)]
        public string DefaultValue { get; set; }

        /// <summary>
        /// Control Type
        /// </summary>
        /// <value>Control Type</value>
        [System.Runtime.Serialization.DataMember(Name = "ControlType", EmitDefaultValue = false)]
        public string ControlType { get; set; }

        /// <summary>
        /// Source Type
        /// </summary>
        /// <value>Source Type</value>
        [System.Runtime.Serialization.DataMember(Name = "SourceType", EmitDefaultValue = false)]
        public int? SourceType { get; set; }

        /// <summary>
        /// List Source
        /// </summary>
        /// <value>List Source</value>
        [System.Runtime.Serialization.DataMember(Name = "ListSource", EmitDefaultValue = false)]
        public string ListSource { get; set; }

        /// <summary>
        /// Display Column
        /// </summary>
        /// <value>Display Column</value>
        [System.Runtime.Serialization.DataMember(Name = "DisplayColumn", EmitDefaultValue = false)]
        public string DisplayColumn { get; set; }

        /// <summary>
        /// Value Column
        /// </summary>
        /// <value>Value Column</value>
        [System.Runtime.Serialization.DataMember(Name = "ValueColumn", EmitDefaultValue = false)]
        public string ValueColumn { get; set; }

        /// <summary>
        /// Sequence Identifier
        /// </summary>
        /// <value>Sequence Identifier</value>
        [System.Runtime.Serialization.DataMember(Name = "SysRevID", EmitDefaultValue = false)]
        public long? SysRevID { get; set; }

        /// <summary>
        /// Row unique identifier
        /// </summary>
        /// <value>Row unique identifier</value>
        [System.Runtime.Serialization.DataMember(Name = "SysRowID", EmitDefaultValue = false)]
        public System.Guid? SysRowID { get; set; }

        /// <summary>
        /// Sequence number.
        /// </summary>
        /// <value>Sequence number.</value>
        [System.Runtime.Serialization.DataMember(Name = "Seq", EmitDefaultValue = false)]
        public int? Seq { get; set; }

        /// <summary>
        /// A bit flag to manage implementation details.
        /// </summary>
        /// <value>A bit flag to manage implementation details.</value>
        [System.Runtime.Serialization.DataMember(Name = "BitFlag", EmitDefaultValue = false)]
        public int? BitFlag { get; set; }

        /// <summary>
        /// Common modification item to internal system.
        /// </summary>
        /// <value>Common modification item to internal system.</value>
        [System.Runtime.Serialization.DataMember(Name = "RowMod", EmitDefaultValue = false)]
        public string RowMod { get; set; }

        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            // Each line is "  Name: value" ended by "\n". A null string or an empty nullable
            // appends nothing, so an unset field reads "Name: " with an empty value. The output is
            // only for reading and is never parsed back.
            var sb = new System.Text.StringBuilder();
            // The header text is fixed and does not follow renames of the class.
            sb.Append("class IceTablesetsQueryCtrlDesignerRow {\n");
            sb.Append("  Company: ").Append(Company).Append("\n");
            sb.Append("  QueryID: ").Append(QueryID).Append("\n");
            sb.Append("  ControlID: ").Append(ControlID).Append("\n");
            sb.Append("  DataSource: ").Append(DataSource).Append("\n");
            sb.Append("  DataType: ").Append(DataType).Append("\n");
            sb.Append("  FieldFormat: ").Append(FieldFormat).Append("\n");
            sb.Append("  IsMandatory: ").Append(IsMandatory).Append("\n");
            sb.Append("  DefaultValue: ").Append(DefaultValue).Append("\n");
            sb.Append("  ControlType: ").Append(ControlType).Append("\n");
            sb.Append("  SourceType: ").Append(SourceType).Append("\n");
            sb.Append("  ListSource: ").Append(ListSource).Append("\n");
            sb.Append("  DisplayColumn: ").Append(DisplayColumn).Append("\n");
            sb.Append("  ValueColumn: ").Append(ValueColumn).Append("\n");
            sb.Append("  SysRevID: ").Append(SysRevID).Append("\n");
            sb.Append("  SysRowID: ").Append(SysRowID).Append("\n");
            sb.Append("  Seq: ").Append(Seq).Append("\n");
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
            // Only DataMember properties are written, under their Name values. EmitDefaultValue =
            // false drops null properties, so unset fields are absent rather than written as null.
            // Output is indented.
            return Newtonsoft.Json.JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented);
        }

        /// <summary>
        /// Returns true if objects are equal
        /// </summary>
        /// <param name="input">Object to be compared</param>
        /// <returns>Boolean</returns>
        public override bool Equals(object input)
        {
            // The "as" cast turns null and objects of other types into null, which the typed
            // overload treats as not equal.
            return this.Equals(input as IceTablesetsQueryCtrlDesignerRow);
        }

        /// <summary>
        /// Returns true if IceTablesetsQueryCtrlDesignerRow instances are equal
        /// </summary>
        /// <param name="input">Instance of IceTablesetsQueryCtrlDesignerRow to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(IceTablesetsQueryCtrlDesignerRow input)
        {
            // A null input always gives false, even though every field of this instance may be
            // null.
            if (input == null)
                return false;

            // All eighteen fields must match. Null matches only null, and strings compare
            // case-sensitively by ordinal value. Any field added to the class must be added here
            // and to GetHashCode together.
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
                    this.ControlID == input.ControlID ||
                    (this.ControlID != null &&
                    this.ControlID.Equals(input.ControlID))
                ) &&
                (
                    this.DataSource == input.DataSource ||
                    (this.DataSource != null &&
                    this.DataSource.Equals(input.DataSource))
                ) &&
                (
                    this.DataType == input.DataType ||
                    (this.DataType != null &&
                    this.DataType.Equals(input.DataType))
                ) &&
                (
                    this.FieldFormat == input.FieldFormat ||
                    (this.FieldFormat != null &&
                    this.FieldFormat.Equals(input.FieldFormat))
                ) &&
                (
                    this.IsMandatory == input.IsMandatory ||
                    (this.IsMandatory != null &&
                    this.IsMandatory.Equals(input.IsMandatory))
                ) &&
                (
                    this.DefaultValue == input.DefaultValue ||
                    (this.DefaultValue != null &&
                    this.DefaultValue.Equals(input.DefaultValue))
                ) &&
                (
                    this.ControlType == input.ControlType ||
                    (this.ControlType != null &&
                    this.ControlType.Equals(input.ControlType))
                ) &&
                (
                    this.SourceType == input.SourceType ||
                    (this.SourceType != null &&
                    this.SourceType.Equals(input.SourceType))
                ) &&
                (
                    this.ListSource == input.ListSource ||
                    (this.ListSource != null &&
                    this.ListSource.Equals(input.ListSource))
                ) &&
                (
                    this.DisplayColumn == input.DisplayColumn ||
                    (this.DisplayColumn != null &&
                    this.DisplayColumn.Equals(input.DisplayColumn))
                ) &&
                (
                    this.ValueColumn == input.ValueColumn ||
                    (this.ValueColumn != null &&
                    this.ValueColumn.Equals(input.ValueColumn))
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
                    this.Seq == input.Seq ||
                    (this.Seq != null &&
                    this.Seq.Equals(input.Seq))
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
            unchecked // Overflow is fine, just wrap
            {
                // Same scheme as the designer row: seed 41, then hash * 59 + fieldHash for each
                // non-null field in order. For example, with Seq = 3 only, the result is 41 * 59 +
                // 3 = 2422. Reordering these lines changes every hash, but equality is not
                // affected.
                int hashCode = 41;
                // An all-null row returns the seed 41 unchanged.
                if (this.Company != null)
                    hashCode = hashCode * 59 + this.Company.GetHashCode();
                if (this.QueryID != null)
                    hashCode = hashCode * 59 + this.QueryID.GetHashCode();
                if (this.ControlID != null)
                    hashCode = hashCode * 59 + this.ControlID.GetHashCode();
                if (this.DataSource != null)
                    hashCode = hashCode * 59 + this.DataSource.GetHashCode();
                if (this.DataType != null)
                    hashCode = hashCode * 59 + this.DataType.GetHashCode();
                if (this.FieldFormat != null)
                    hashCode = hashCode * 59 + this.FieldFormat.GetHashCode();
                if (this.IsMandatory != null)
                    hashCode = hashCode * 59 + this.IsMandatory.GetHashCode();
                if (this.DefaultValue != null)
                    hashCode = hashCode * 59 + this.DefaultValue.GetHashCode();
                if (this.ControlType != null)
                    hashCode = hashCode * 59 + this.ControlType.GetHashCode();
                if (this.SourceType != null)
                    hashCode = hashCode * 59 + this.SourceType.GetHashCode();
                if (this.ListSource != null)
                    hashCode = hashCode * 59 + this.ListSource.GetHashCode();
                if (this.DisplayColumn != null)
                    hashCode = hashCode * 59 + this.DisplayColumn.GetHashCode();
                if (this.ValueColumn != null)
                    hashCode = hashCode * 59 + this.ValueColumn.GetHashCode();
                if (this.SysRevID != null)
                    hashCode = hashCode * 59 + this.SysRevID.GetHashCode();
                if (this.SysRowID != null)
                    hashCode = hashCode * 59 + this.SysRowID.GetHashCode();
                if (this.Seq != null)
                    hashCode = hashCode * 59 + this.Seq.GetHashCode();
                if (this.BitFlag != null)
                    hashCode = hashCode * 59 + this.BitFlag.GetHashCode();
                // Adding fields after this one changes hashes only for rows where the new field is
                // non-null.
                if (this.RowMod != null)
                    hashCode = hashCode * 59 + this.RowMod.GetHashCode();
                // Every property has a public setter. Changing one after the row is placed in a
                // hashed collection leaves it under its old hash, where lookups will not find it.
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
            // Returns an empty sequence, so Validator calls never report errors for this row,
            // whatever its field values.
            yield break;
        }
    }
}
