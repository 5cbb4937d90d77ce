namespace QuasaRia.Core.Olap.Elements.Members.Bucketing.Dates
{
    using QuasaRia.Core.Olap.Elements.Dimensions.Bucketing;
    using QuasaRia.Core.Olap.Elements.Dimensions.Bucketing.Dates;
    using Newtonsoft.Json;
    using System;
    using System.Diagnostics;

    /// <summary>
    /// A bucket a date can fall into.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [DebuggerDisplay("{UniqueName}, Days = {DaysInBucket}, From = {EffectiveFrom}, To = {EffectiveTo}")]
    public class DateBucketMember : BucketMember
    {
        [JsonProperty]
        private int daysInBucket;

        #region Constructors and Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DateBucketMember"/> class.
        /// </summary>
        /// <param name="dimension">The date bucketing dimension.</param>
        public DateBucketMember(DateBucketingDimension dimension) : base((BucketingDimension)dimension)
        {
            // Defaults to one day; the parameterless constructor used for deserialization leaves
            // it at zero until set.
            this.daysInBucket = 1;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DateBucketMember"/> class.
        /// </summary>
        public DateBucketMember()
        {
        }

        #endregion Constructors and Destructor

        #region Public Properties

        /// <summary>
        /// Gets or sets the number of days the bucket holds.
        /// </summary>
        /// <value>
        /// This always gets copied across from the subtotal methods, this value always occurs, but initialization is added as a safety.
        /// </value>
        public int DaysInBucket
        {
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
        /// The utc effective date member falls and beings in or after this date/time.
        /// </summary>
        public DateTime EffectiveFrom { get; set; }

        /// <summary>
        /// The utc effective date member falls and beings in or before this date/time.
        /// </summary>
        public DateTime EffectiveTo { get; set; }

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
                // MinValue in either bound means no range, which is why ClearRange sets both to
                // MinValue.
                return this.EffectiveFrom != DateTime.MinValue && this.EffectiveTo != DateTime.MinValue;
            }
        }

        #endregion Public Properties

        #region Public Methods and Operators

        /// <summary>
        /// Resets EffectiveFrom and EffectiveTo to their default values.
        /// </summary>
        public void ClearRange()
        {
            this.EffectiveFrom = DateTime.MinValue;
            // Unlike the aging bucket, clearing sets EffectiveTo to MinValue, so InRange then
            // matches only DateTime.MinValue itself.
            this.EffectiveTo = DateTime.MinValue;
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

            DateBucketMember otherMember = other as DateBucketMember;
            if (otherMember != null)
            {
                this.DaysInBucket = otherMember.DaysInBucket;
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
                // The base check already returned true for a different type, so the cast succeeds
                // here.
                DateBucketMember otherMember = other as DateBucketMember;
                hasChanges = otherMember.DaysInBucket != this.DaysInBucket ||
                    otherMember.EffectiveFrom != this.EffectiveFrom ||
                    otherMember.EffectiveTo != this.EffectiveTo;
            }

            return hasChanges;
        }

        #endregion Public Methods and Operators
    }
}
