using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Bucketing;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Library;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Serialization.Reports;

namespace QuasaRia.Core.Olap.Elements.Dimensions.Bucketing
{
    /// <summary>
    /// With opt-in serialization, only the fields marked JsonProperty (caption, nullValues and id)
    /// are written and read.
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public abstract class BucketingDimension : Dimension, IQuasaRiaCreatedDimension, ILibraryObject
    {
        /// <summary>
        /// The dimension caption which is used by the TableData.
        /// </summary>
        [JsonProperty]
        private string caption;

        /// <summary>
        /// Indicates the default behavior when we find a value that doesn't fit somewhere.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        private NullValueHandling nullValues;

        /// <summary>
        /// Gets or sets the caption.
        /// </summary>
        /// <value>
        /// The caption.
        /// </value>
        public override string Caption
        {
            get { return caption; }
            set { caption = value; }
        }

        /// <summary>
        /// Gets ColumnType bucket members.
        /// </summary>
        public abstract IEnumerable<BucketMember> BucketMembers { get; }

        /// <summary>
        /// Gets or sets the type of the nullvalue.
        /// Example Within until dimension Top X negative X is greater then X, this is null bucket value.
        /// </summary>
        /// <value>
        /// The type of the nullvalue.
        /// </value>
        public NullValueHandling NullValues
        {
            get { return nullValues; }
            set { nullValues = value; }
        }

        /// <summary>
        /// List of the required dimensions
        /// </summary>
        public virtual IEnumerable<string> RequiredDimensions
        {
            get { return Enumerable.Empty<string>(); }
        }

        /// <summary>
        /// List of the dimensions that require the <see cref="SingleDimensionSelection"/> members.
        /// </summary>
        public virtual IEnumerable<Dimension> RelatedDimensions
        {
            get { return Enumerable.Empty<Dimension>(); }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public override string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                // The setter writes UniqueName rather than a name field, adding square brackets. A
                // null value clears UniqueName.
                this.UniqueName = value != null ? NameUtils.EnsureSquareBrackets(value) : null;
            }
        }

        /// <summary>
        /// Each new instance gets a fresh id. Deserialization replaces it with the stored one,
        /// because the field is serialized.
        /// </summary>
        [JsonProperty]
        private Guid id = Guid.NewGuid();

        /// <summary>
        /// Gets the id of the library object.
        /// </summary>
        public Guid Id
        {
            get { return id; }
        }

        /// <summary>
        /// Gets the members.
        /// </summary>
        /// <value>
        /// The members.
        /// </value>
        public System.Collections.Generic.IEnumerable<Members.IQuasaRiaCreatedMember> Members
        {
            get { return BucketMembers; }
        }

        #region construction

        /// <summary>
        /// Initializes a new instance of the <see cref="BucketingDimension"/> class.
        /// </summary>
        protected BucketingDimension()
        {
        }

        #endregion construction

        /// <summary>
        /// Creates the non database member.
        /// </summary>
        /// <param name="codeValue">The code value.</param>
        /// <param name="captionValue">The caption value.</param>
        /// <returns></returns>
        public override Members.Member CreateNonDatabaseMember(Variant codeValue, Variant captionValue)
        {
            string codeValueString = codeValue.GetValueAsString();

            // All the invalid characters will be taken out.
            string name = NameUtils.RemoveInvalidCharacters(codeValueString, NameUtils.InvalidCharacterSetCategory.Legacy);

            return new AttributeMember()
            {
                CodeValue = new Variant(name),
                Dimension = this,
                UniqueName = CreateChildUniqueName(name)
            };
        }

        #region Abstract Methods

        /// <summary>
        /// Gets the ColumnType maping a member to a members.
        /// </summary>
        /// <param name="tuple">The tuple.</param>
        /// <returns></returns>
        public abstract Member GetBucketingMember(TypedOlapTuple<Member> tuple);

        /// <summary>
        /// Sets the bucket members.
        /// </summary>
        /// <param name="members">The bucket members.</param>
        public abstract void SetMembers(IEnumerable<BucketMember> members);

        /// <summary>
        /// Resets the non persistables..
        /// </summary>
        /// <param name="args">The <see cref="QuasaRia.Core.Serialization.Reports.ResetNonPersistablesEventArgs">ResetNonPersistablesEventArgs</see> instance containing the event data.</param>
        /// <returns></returns>
        public abstract bool ResetNonPersistables(ResetNonPersistablesEventArgs args);

        /// <summary>
        /// Moves the column up in the bucketMemberExpressions index, if possible.
        /// </summary>
        /// <param name="member">The column to move.</param>
        public abstract void MoveMemberUp(BucketMember member);

        /// <summary>
        /// Moves the column down in the bucketMemberExpressions index, if possible.
        /// </summary>
        /// <param name="member">The column to move.</param>
        public abstract void MoveMemberDown(BucketMember member);

        /// <summary>
        /// Adds the member.
        /// </summary>
        /// <param name="member">Column type</param>
        public abstract void AddMember(BucketMember member);

        /// <summary>
        /// Removes the column bucket member by name from the bucketMemberExpressions.
        /// </summary>
        /// <param name="member">The bucket column.</param>
        /// <returns>True if the bucket column was removed</returns>
        public abstract bool RemoveMember(BucketMember member);

        #endregion Abstract Methods

        #region methods

        /// <summary>
        /// Gets the handle null value.
        /// </summary>
        /// <returns></returns>
        protected Member HandleNullValue()
        {
            Member member = null;

            // Decides which bucket takes a value that fits nowhere. Exclude returns null.
            switch (NullValues)
            {
                case NullValueHandling.IncludeInFirstBucket:
                    // Returns null when there are no bucket members.
                    member = BucketMembers.FirstOrDefault();
                    break;
                case NullValueHandling.IncludeInLastBucket:
                    member = BucketMembers.LastOrDefault();
                    break;
                case NullValueHandling.Exclude:
                    break;
                default:
                    // Any NullValueHandling value not listed here fails loudly instead of being
                    // treated as Exclude.
                    throw new NotImplementedException("Unknown NullValueHandling Type: " + NullValues.ToString());
            }

            return member;
        }

        /// <summary>
        /// Updates the variables.
        /// </summary>
        /// <param name="variables">The variables.</param>
        public virtual void UpdateVariables(IEnumerable<IVariableMember> variables)
        {
            //nothing needs to be done.
        }

        /// <summary>
        /// Determines whether [has changes] [the specified other].
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns>
        ///   <c>true</c> if [has changes] [the specified other]; otherwise, <c>false</c>.
        /// </returns>
        public virtual bool HasChanges(IQuasaRiaCreatedDimension other)
        {
            BucketingDimension dimension = other as BucketingDimension;

            // The cheap checks come first. A null or differently typed other means changed.
            // Short-circuiting also guarantees that dimension is not null before its members are
            // read.
            bool hasChanges = dimension == null || dimension.GetType() != GetType() || dimension.UniqueName != UniqueName || dimension.Caption != Caption || dimension.NullValues != NullValues || dimension.Members.Count() != Members.Count();

            //if there isn't a change yet
            if (!hasChanges)
            {
                // Members are compared by position, so the same buckets in a different order count
                // as a change. The loop stops at the first difference.
                for (int i = 0; !hasChanges && i < Members.Count(); i++)
                {
                    hasChanges = Members.ElementAt(i).HasChanges(dimension.Members.ElementAt(i));
                }
            }
            return hasChanges;
        }

        /// <summary>
        /// Regenerates the library object id.
        /// </summary>
        public void RegenerateLibraryObjectId()
        {
            // Gives the object a new library identity, for example after copying, so it no longer
            // shares the original's id.
            id = Guid.NewGuid();
        }

        #endregion methods
    }
}
