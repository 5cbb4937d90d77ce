namespace QuasaRia.Core.Olap.Elements.Members.Data.Values
{
    using QuasaRia.Core.Contracts;
    using QuasaRia.Core.Data;
    using QuasaRia.Core.Olap.Elements.Dimensions;
    using QuasaRia.Core.Reports.Olap.Captions;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Provides an asterisk member for any dimension.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class AsteriskMember : AttributeMember, IValueMember
    {
        /// <summary>
        /// The name of the member used in internal logic.
        /// </summary>
        public const string MemberName = "<Asterisk>";

        /// <summary>
        /// The name of the member as it will appear in the query.
        /// </summary> 
        public const string MemberValue = "*";

        /// <summary>
        /// The uniqueNamePart of the member.
        /// </summary>
        public override Variant QueryValue
        {
            // The query sees the literal asterisk, while the code and unique name use the
            // bracketed internal name, so the two must not be swapped.
            get { return new Variant(MemberValue); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AsteriskMember"/> class.
        /// </summary>
        /// <param name="dimension">The dimension that this member belongs to.</param>
        [JsonConstructor]
        protected AsteriskMember(Dimension dimension)
            : base()
        {
            // Dimension is set first because the unique name is built from it; a null dimension
            // fails here.
            Dimension = dimension;
            UniqueName = dimension.CreateChildUniqueName(MemberName);
            // The code value holds the internal name, not the asterisk, so code captions show the
            // bracketed name.
            codeValue = new Variant(MemberName);
        }

        public override Variant EvaluateMemberCaption(MemberCaption memberCaption)
        {
            // Without an override the caption is the asterisk itself, which is also what CompareTo
            // sorts on.
            return new Variant(captionOverride == null ? MemberValue : captionOverride);
        }

        /// <summary>
        /// Indicates whether the <paramref name="name"/> passed in is an asterisk member, whether the name is translated or not.
        /// </summary>
        /// <param name="name">The name to check.</param>
        /// <returns>True if the <paramref name="name"/> is an asterisk member.</returns>
        public static bool IsAsteriskMember(string name)
        {
            Contract.RequiresNotNullOrEmpty(name, "name");

            // Matching ignores case, so "<asterisk>" also counts; null or empty names are rejected
            // before this check.
            return string.Equals(name, MemberName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Compares the current member to the given object.
        /// </summary>
        /// <param name="obj">Another object to compare to.</param>
        /// <returns>
        /// A signed number indicating the relative values of this instance and the value parameter. A number returned is less than zero if this
        /// instance precedes the given object in the sort order, and zero if this instance occurs in the same position in the sort order as the given
        /// object. A number greater than Zero is returned if this instance follows the given object in the sort order.
        /// </returns>
        public override int CompareTo(object obj)
        {
            int returnValue = base.CompareTo(obj);

            // If the logic above decided that both member types are the same, vary the test
            if (returnValue == 0)
            {
                // Sort on the value of the member
                returnValue = this.EvaluateMemberCaption().CompareTo(((Member)obj).EvaluateMemberCaption());
            }

            return returnValue;
        }

        /// <summary>
        /// Gets an instance of an asterisk member for the dimension passed in.
        /// </summary>
        /// <param name="dimension">The dimension for the member.</param>
        /// <returns>An <see cref="AsteriskMember"/>.</returns>
        public static AsteriskMember Get(Dimension dimension)
        {
            AsteriskMember member;

            // The cache is keyed by dimension and is static, so each dimension shares one instance
            // for the life of the process; the dictionary is locked, so concurrent first calls
            // share a single instance.
            lock (memberCache)
            {
                if (!memberCache.TryGetValue(dimension, out member))
                {
                    member = new AsteriskMember(dimension);
                    memberCache[dimension] = member;
                }
            }

            return member;
        }

        /// <summary>
        /// Sets the caption override of this member, but only if it is not one of the
        /// instances known to the memberCache.
        /// </summary>
        /// <param name="caption">The caption override.</param>
        public override void SetCaptionOverride(string caption)
        {
            // Cached instances are shared by every report on the dimension, so an override on one
            // would change them all; only uncached copies accept it.
            bool isCached;
            lock (memberCache)
            {
                isCached = memberCache.Values.Where(m => object.ReferenceEquals(m, this)).Any();
            }

            if (!isCached)
            {
                base.SetCaptionOverride(caption);
            }
        }

        /// <summary>
        /// Static member cache - keyed by dimension.
        /// </summary>
        private static Dictionary<Dimension, AsteriskMember> memberCache = new Dictionary<Dimension, AsteriskMember>();
    }
}
