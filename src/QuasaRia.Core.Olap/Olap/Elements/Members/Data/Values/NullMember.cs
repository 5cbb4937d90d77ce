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
    /// Provides an <c>&lt;Null&gt;</c> member for any dimension.
    /// Please audit all 'Null Member' logic after changing the value of this member name.
    /// The name needs to remain understandable across all systems, unless we
    /// use a translation key.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class NullMember : AttributeMember, IValueMember
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NullMember"/> class.
        /// </summary>
        /// <param name="dimension">The dimension that this member belongs to.</param>
        [JsonConstructor]
        protected NullMember(Dimension dimension)
            : base()
        {
            Dimension = dimension;
            // The unique name and code use "<Null>", while the caption defaults to empty, so a
            // null member shows as blank.
            UniqueName = dimension.CreateChildUniqueName("<Null>");
            codeValue = new Variant("<Null>");
        }

        public override Variant EvaluateMemberCaption(MemberCaption memberCaption)
        {
            // An empty default caption means null and blank members both display as empty unless
            // overridden.
            return new Variant(captionOverride == null ? string.Empty : captionOverride);
        }

        /// <summary>
        /// Indicates whether the <paramref name="name"/> passed in is a null member, whether the name is translated or not.
        /// </summary>
        /// <param name="name">The name to check.</param>
        /// <returns>True if the <paramref name="name"/> is a null member.</returns>
        public static bool IsNullMember(string name)
        {
            Contract.RequiresNotNullOrEmpty(name, "name");

            // Matching ignores case; null or empty names fail the contract.
            return string.Equals(name, "<Null>", StringComparison.OrdinalIgnoreCase);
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
        /// Gets an instance of a null member for the dimension passed in.
        /// </summary>
        /// <param name="dimension">The dimension for the member.</param>
        /// <returns>An <see cref="NullMember"/>.</returns>
        public static NullMember Get(Dimension dimension)
        {
            NullMember member;

            // One shared instance per dimension in a static dictionary that is never cleared,
            // guarded by a lock so concurrent first calls share a single instance.
            lock (memberCache)
            {
                if (!memberCache.TryGetValue(dimension, out member))
                {
                    member = new NullMember(dimension);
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
            // Overrides on the shared cached instance are ignored so they cannot leak into every
            // report using the dimension.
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
        private static Dictionary<Dimension, NullMember> memberCache = new Dictionary<Dimension, NullMember>();
    }
}
