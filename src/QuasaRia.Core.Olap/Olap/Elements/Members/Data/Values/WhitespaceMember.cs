namespace QuasaRia.Core.Olap.Elements.Members.Data.Values
{
    using QuasaRia.Core.Contracts;
    using QuasaRia.Core.Data;
    using QuasaRia.Core.Olap.Elements.Dimensions;
    using QuasaRia.Core.Reports.Olap.Captions;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Provides a whitespace member for any dimension.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class WhitespaceMember : AttributeMember, IValueMember
    {
        /// <summary>
        /// The name of the member used in internal logic.
        /// </summary>
        public const string MemberName = "<Whitespace>";

        /// <summary>
        /// Initializes a new instance of the <see cref="WhitespaceMember"/> class.
        /// </summary>
        /// <param name="dimension">The dimension that this member belongs to.</param>
        [JsonConstructor]
        protected WhitespaceMember(Dimension dimension)
            : base()
        {
            Dimension = dimension;
            // Dimension must be set first because the unique name is built from it.
            UniqueName = dimension.CreateChildUniqueName(MemberName);
            codeValue = new Variant(MemberName);
        }

        /// <summary>
        /// Flags whether this member can have its caption overridden in the 'Dimension members' screen.
        /// 
        /// We don't want the Whitespace member to be renamed, as there is logic that identifies a this kind of member using the 'Whitespace' 
        /// string - changing how this member is displayed would break this logic.
        /// </summary>
        public override bool CanOverrideCaptionInMemberCaptionsScreen
        {
            get
            {
                // Other logic recognises this member by its whitespace name, so it is kept out of
                // the member captions screen.
                return false;
            }
        }

        /// <summary>
        /// Evaluates the display value returned from the member caption.
        /// </summary>
        public override Variant EvaluateMemberCaption(MemberCaption memberCaption)
        {
            // The default caption is empty, the same as null and blank members, so they differ
            // only by code and unique name.
            return new Variant(this.captionOverride == null ? string.Empty : this.captionOverride);
        }

        /// <summary>
        /// Indicates whether the <paramref name="name"/> passed in is a whitespace member, whether the name is translated or not.
        /// </summary>
        /// <param name="name">The name to check.</param>
        /// <returns>True if the <paramref name="name"/> is a whitespace member.</returns>
        public static bool IsWhitespaceMember(string name)
        {
            Contract.RequiresNotNullOrEmpty(name, "name");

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
        /// Gets an instance of a whitespace member for the dimension passed in.
        /// </summary>
        /// <param name="dimension">The dimension for the member.</param>
        /// <returns>An <see cref="WhitespaceMember"/>.</returns>
        public static WhitespaceMember Get(Dimension dimension)
        {
            WhitespaceMember member;

            // One shared instance per dimension; unlike the other value members, this class has no
            // caption override guard on the cached instance. The lock makes concurrent first calls
            // share a single instance.
            lock (memberCache)
            {
                if (!memberCache.TryGetValue(dimension, out member))
                {
                    member = new WhitespaceMember(dimension);
                    memberCache[dimension] = member;
                }
            }

            return member;
        }

        /// <summary>
        /// Static member cache - keyed by dimension.
        /// </summary>
        private static Dictionary<Dimension, WhitespaceMember> memberCache = new Dictionary<Dimension, WhitespaceMember>();
    }
}
