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
    /// Provides an empty string member for any dimension that has a value that
    /// is an empty string.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class EmptyStringMember : AttributeMember, IValueMember
    {
        /// <summary>
        /// The uniqueNamePart of the member.
        /// </summary>
        public override Variant QueryValue
        {
            // The query value is an empty string while the code and unique name use "<Blank>", so
            // the placeholder is never sent to the query.
            get { return new Variant(string.Empty); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EmptyStringMember"/> class.
        /// </summary>
        /// <param name="dimension">The dimension that this member belongs to.</param>
        [JsonConstructor]
        protected EmptyStringMember(Dimension dimension)
            : base()
        {
            Dimension = dimension;
            // Dimension must be set before this line because the unique name is derived from it.
            UniqueName = dimension.CreateChildUniqueName("<Blank>");
            codeValue = new Variant("<Blank>");
        }

        public override Variant EvaluateMemberCaption(MemberCaption memberCaption)
        {
            // The default caption is empty, so blank members sort before most captions when
            // CompareTo breaks a tie.
            return new Variant(captionOverride == null ? string.Empty : captionOverride);
        }

        /// <summary>
        /// Indicates whether the <paramref name="name"/> passed in is an empty string member, whether the name is translated or not.
        /// </summary>
        /// <param name="name">The name to check.</param>
        /// <returns>True if the <paramref name="name"/> is an empty string member.</returns>
        public static bool IsEmptyStringMember(string name)
        {
            Contract.RequiresNotNullOrEmpty(name, "name");

            // Matching ignores case; null or empty names fail the contract rather than returning
            // false.
            return string.Equals(name, "<Blank>", StringComparison.OrdinalIgnoreCase);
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
        /// Gets an instance of an empty string member for the dimension passed in.
        /// </summary>
        /// <param name="dimension">The dimension for the member.</param>
        /// <returns>An <see cref="EmptyStringMember"/>.</returns>
        public static EmptyStringMember Get(Dimension dimension)
        {
            EmptyStringMember member;

            // One shared instance per dimension, kept in a static dictionary guarded by a lock, so
            // concurrent first calls share a single instance.
            lock (memberCache)
            {
                if (!memberCache.TryGetValue(dimension, out member))
                {
                    member = new EmptyStringMember(dimension);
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
            // Shared cached instances refuse overrides so one report cannot rename blank members
            // for every other report on the dimension.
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
        private static Dictionary<Dimension, EmptyStringMember> memberCache = new Dictionary<Dimension, EmptyStringMember>();
    }
}
