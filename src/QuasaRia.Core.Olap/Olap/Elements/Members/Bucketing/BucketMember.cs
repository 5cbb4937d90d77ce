namespace QuasaRia.Core.Olap.Elements.Members.Bucketing
{
    using QuasaRia.Core.Contracts;
    using QuasaRia.Core.Data;
    using QuasaRia.Core.Olap.Elements.Dimensions;
    using QuasaRia.Core.Olap.Elements.Dimensions.Bucketing;
    using QuasaRia.Core.Olap.Library;
    using QuasaRia.Core.Reports.Olap.Captions;
    using Newtonsoft.Json;
    using System;
    using System.Diagnostics;
    using System.Linq;

    #region Public Class Definitions

    /// <summary>
    /// A bucket a date can fall into.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [DebuggerDisplay("UniqueName = {UniqueName}")]
    public abstract class BucketMember : Member, IHasCaption, IQuasaRiaCreatedMember
    {
        /// <summary>
        /// The caption is persisted through this field, since the Caption property carries no
        /// JsonProperty.
        /// </summary>
        [JsonProperty]
        private string caption;

        #region Constructors and Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="BucketMember"/> class.
        /// </summary>
        /// <param name="dimension">The bucketing dimension.</param>
        public BucketMember(BucketingDimension dimension)
        {
            // The parameterless constructor leaves Dimension unset for deserialization; this one
            // requires a dimension.
            Contract.RequiresNotNull(dimension, "dimension");
            this.Dimension = dimension;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BucketMember"/> class.
        /// </summary>
        public BucketMember()
        {

        }

        #endregion Constructors and Destructor

        #region Public Properties

        /// <summary>
        /// Gets or sets the caption of the bucket.
        /// </summary>
        public string Caption
        {
            get
            {
                return this.caption;
            }

            set
            {
                this.caption = value;
            }
        }

        #endregion Public Properties

        #region Public Methods and Operators

        /// <summary>
        /// Evaluates the member caption.
        /// </summary>
        /// <returns>A <see cref="Variant"/>.</returns>
        public override Variant EvaluateMemberCaption()
        {
            return new Variant(this.Caption);
        }

        /// <summary>
        /// Evaluates the member caption.
        /// </summary>
        /// <param name="memberCaption">Whether to return the code, caption or code and caption of the member.</param>
        /// <returns>A <see cref="Variant"/>.</returns>
        public override Variant EvaluateMemberCaption(MemberCaption memberCaption)
        {
            // Buckets always show the caption, whatever caption type is asked for.
            return new Variant(this.Caption);
        }

        /// <summary>
        /// Copies the attributes set against this date member to the passed in object.
        /// </summary>
        /// <param name="other">An instance of an equally typed object to copy from.</param>
        public override void CopyFrom(OlapElement other)
        {
            // Copies the caption only when the source is a BucketMember; other types just get the
            // base copy.
            base.CopyFrom(other);

            BucketMember otherMember = other as BucketMember;
            if (otherMember != null)
            {
                this.caption = otherMember.caption;
            }
        }

        /// <summary>
        /// Determines whether this instance contains definitional changes (other than caption)
        /// </summary>
        /// <param name="other">The dimension to compare to</param>
        /// <returns>True if there is an override, otherwise False.</returns>
        public virtual bool HasChanges(IQuasaRiaCreatedMember other)
        {
            BucketMember otherMember = other as BucketMember;
            // Caption differences count as changes here, despite the summary.
            return otherMember == null
                || otherMember.GetType() != this.GetType()
                || otherMember.UniqueName != this.UniqueName
                || otherMember.Caption != this.Caption;
        }

        /// <summary>
        /// Updates member related QuasaRia created dimensions on the calculation
        /// </summary>
        /// <param name="updatedDimension">The updated dimension</param>
        /// <returns>True if calculation is dependent upon the dimension</returns>
        public override bool UpdateQuasaRiaCreatedDimension(IQuasaRiaCreatedDimension updatedDimension)
        {
            Contract.RequiresNotNull(updatedDimension, "updatedDimension");
            // The updated dimension must be this member's own, matched by unique name.
            Contract.Requires<ArgumentException>(this.Dimension.UniqueName == updatedDimension.UniqueName, "Dimensions do not match.");

            bool hasDependency = base.UpdateQuasaRiaCreatedDimension(updatedDimension);
            if (hasDependency)
            {
                IQuasaRiaCreatedMember member = updatedDimension.Members.FirstOrDefault(m => m.UniqueName == this.UniqueName);
                // A bucket no longer present in the updated dimension reports no dependency and is
                // left unchanged.
                hasDependency = member != null;
                if (hasDependency)
                {
                    this.CopyFrom(member as BucketMember);
                }
            }

            return hasDependency;
        }

        /// <summary>
        /// Indicates if this member can override caption.
        /// </summary>
        public override bool CanOverrideCaptionInMemberCaptionsScreen
        {
            get
            {
                return false;
            }
        }

        #endregion Public Methods and Operators
    }

    #endregion Public Class Definitions
}
