namespace QuasaRia.Core.Olap.Elements.Members.Bucketing.Dates
{
    using QuasaRia.Core.Olap.Elements.Dimensions.Bucketing;
    using QuasaRia.Core.Olap.Elements.Dimensions.Bucketing.Dates;
    using Newtonsoft.Json;
    using System;
    using System.Diagnostics;

    #region Public Class Definitions

    /// <summary>
    /// A bucket a date can fall into.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [DebuggerDisplay("{UniqueName}, Days = {DaysInBucket}, From = {StartDayRange}, To = {EndDayRange}")]
    public class AgingDateBucketMember : BucketMember
    {
        [JsonProperty]
        private int daysInBucket;

        #region Constructors and Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="AgingDateBucketMember"/> class.
        /// </summary>
        /// <param name="dimension">The aging date bucketing dimension.</param>
        public AgingDateBucketMember(AgingDateBucketingDimension dimension) : base((BucketingDimension)dimension)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AgingDateBucketMember"/> class.
        /// </summary>
        public AgingDateBucketMember()
        {
        }

        #endregion Constructors and Destructor

        #region Public Properties

        /// <summary>
        /// Gets or sets the number to days the bucket holds.
        /// </summary>
        /// <value>
        /// The number to days the bucket holds.
        /// </value>
        public int DaysInBucket
        {
            // Only daysInBucket is persisted; start and end day ranges and effective dates are not
            // serialized.
            get
            {
                return this.daysInBucket;
            }

            set
            {
                this.daysInBucket = value;
            }
        }

        /// <summary>
        /// Gets or sets the start range of the aging date.
        /// </summary>
        public int? StartDayRange { get; set; }

        /// <summary>
        /// Gets or sets the end range of the aging date.
        /// </summary>
        public int? EndDayRange { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance has a range.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has a range; otherwise, <c>false</c>.
        /// </value>
        public bool HasRange
        {
            get
            {
                // A range needs both ends; one bound alone does not count.
                return this.StartDayRange.HasValue && this.EndDayRange.HasValue;
            }
        }

        /// <summary>
        /// Gets or sets the effective from.
        /// </summary>
        /// <value>
        /// The effective from.
        /// </value>
        public DateTime EffectiveFrom { get; set; }

        /// <summary>
        /// Gets or sets the effective to.
        /// </summary>
        /// <value>
        /// The effective to.
        /// </value>
        public DateTime EffectiveTo { get; set; }
        #endregion Public Properties

        #region Public Methods and Operators

        /// <summary>
        /// Clears the StartDayRange and EndDayRange and resets EffectiveFrom and EffectiveTo to their default values.
        /// </summary>
        public void ClearRange()
        {
            this.StartDayRange = null;
            this.EndDayRange = null;
            this.EffectiveFrom = DateTime.MinValue;
            // Clearing widens the effective window to every date, so InRange is then true for any
            // date.
            this.EffectiveTo = DateTime.MaxValue;
        }

        /// <summary>
        /// Determines if the given datetime falls within the EffectiveFrom and EffectiveTo range
        /// </summary>
        /// <param name="date">The date to test</param>
        /// <returns>True if the date falls within the range; otherwise false</returns>
        public bool InRange(DateTime date)
        {
            // Both ends are inclusive.
            return (date >= this.EffectiveFrom) && (date <= this.EffectiveTo);
        }

        /// <summary>
        /// Copies the attributes set against this date member to the passed in object.
        /// </summary>
        /// <param name="other">An instance of an equally typed object to copy from.</param>
        public override void CopyFrom(OlapElement other)
        {
            base.CopyFrom(other);

            AgingDateBucketMember otherMember = other as AgingDateBucketMember;
            if (otherMember != null)
            {
                this.DaysInBucket = otherMember.DaysInBucket;
                this.StartDayRange = otherMember.StartDayRange;
                // Effective dates are copied too, since HasChanges compares them.
                this.EndDayRange = otherMember.EndDayRange;
                this.EffectiveFrom = otherMember.EffectiveFrom;
                this.EffectiveTo = otherMember.EffectiveTo;
            }
        }

        /// <summary>
        /// Determines whether this instance contains definitional changes (other than 
        /// caption)
        /// </summary>
        /// <param name="other">The dimension to compare to</param>
        /// <returns>True if there is an override, otherwise False.</returns>
        public override bool HasChanges(IQuasaRiaCreatedMember other)
        {
            bool hasChanges = base.HasChanges(other);

            if (!hasChanges)
            {
                // Safe cast: the base check already returned true for a null or different type, so
                // this cast cannot yield null here.
                AgingDateBucketMember otherMember = other as AgingDateBucketMember;
                hasChanges = otherMember.DaysInBucket != this.DaysInBucket ||
                otherMember.EffectiveFrom != this.EffectiveFrom ||
                otherMember.EffectiveTo != this.EffectiveTo;
            }

            return hasChanges;
        }
        #endregion Public Methods and Operators
    }

    #endregion Public Class Definitions
}
