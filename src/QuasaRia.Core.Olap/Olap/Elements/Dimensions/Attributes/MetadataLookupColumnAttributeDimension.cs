/*
 * Column attribute dimension that caches its members by code value, so asking again for a code
 * returns the existing member rather than a new one. Every creation overload funnels into one
 * locked get-or-create routine, which makes non-database members holding both a code and a
 * caption. Clones and copied instances start with an empty cache and MembersLoaded cleared, so
 * they hold no members from the instance they came from.
 */
#region

using System.Collections.Generic;
using QuasaRia.Core.Data;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Data.Values;
using Newtonsoft.Json;

#endregion

namespace QuasaRia.Core.Olap.Elements.Dimensions.Attributes
{
    [JsonObject(MemberSerialization.OptIn)]
    public class MetadataLookupColumnAttributeDimension : ColumnAttributeDimension, IDimensionHasMetadataLookup
    {
        /// <summary>
        /// Lock object taken by the get-or-create routine around every cache lookup and insert.
        /// </summary>
        private readonly object membersByCodeValueSyncRoot = new();
        private Dictionary<Variant, MetadataLookupAttributeMember> membersByCodeValue = new();

        /// <summary>
        /// Selects both code and caption columns, replacing the base code-only selection.
        /// </summary>
        public MetadataLookupColumnAttributeDimension() =>
            SelectionColumns = new[] { CodeSelectionColumn, CaptionSelectionColumn };

        /// <summary>
        ///     Gets a value indicating whether this dimension has captions.
        /// </summary>
        /// <value>
        ///     <c>true</c> if [has captions]; otherwise, <c>false</c>.
        /// </value>
        public bool HasCaptions => true;

        public string MemberCaption { get; set; }

        public bool MembersLoaded { get; set; }

        public IEnumerable<MetadataLookupAttributeMember> Members => membersByCodeValue.Values;

        /// <summary>
        /// Only the first call for a code sets the caption; a later call with the same code and a
        /// different caption returns the original member unchanged.
        /// </summary>
        public override Member CreateNonDatabaseMember(Variant codeValue, Variant captionValue)
        {
            return GetOrCreateMemberFromCode(ref codeValue, ref captionValue);
        }

        /// <summary>
        /// With no caption given, the code doubles as caption; e.g. code 42 yields a member whose
        /// caption is also 42.
        /// </summary>
        public override AttributeMember CreateMember(Variant codeValue)
        {
            return GetOrCreateMemberFromCode(ref codeValue, ref codeValue);
        }

        /// <summary>
        /// T is not used to build the member; the cached member is cast, so a T that the member's
        /// type does not match yields null.
        /// </summary>
        public override T CreateMember<T>(Variant codeValue) where T : class => GetOrCreateMemberFromCode(ref codeValue,
            ref codeValue) as T;

        public override object Clone()
        {
            MetadataLookupColumnAttributeDimension clone = (MetadataLookupColumnAttributeDimension)base.Clone();
            clone.membersByCodeValue = new Dictionary<Variant, MetadataLookupAttributeMember>();
            // The clone gets a new empty cache and is marked not loaded.
            clone.MembersLoaded = false;
            return clone;
        }

        public override void CopyFrom(OlapElement other)
        {
            base.CopyFrom(other);
            if (other is MetadataLookupColumnAttributeDimension)
            {
                // Copying from another instance of this type also discards this instance's own
                // cached members; copying from other types leaves them.
                membersByCodeValue = new Dictionary<Variant, MetadataLookupAttributeMember>();
                MembersLoaded = false;
            }
        }

        private MetadataLookupAttributeMember GetOrCreateMemberFromCode(ref Variant codeValue,
            ref Variant captionValue)
        {
            //The members will be loaded asynchronously. This could lead to cross-thread access so lock the
            //currently loaded members.
            lock (membersByCodeValueSyncRoot)
            {
                // Unlike the base class, the code is used as given, with no conversion to the
                // dimension's variant type.
                if (!membersByCodeValue.TryGetValue(codeValue, out MetadataLookupAttributeMember attributeMember))
                {
                    attributeMember = new MetadataLookupAttributeMember
                    {
                        UniqueName = CreateChildUniqueName(codeValue.GetValueAsString()),
                        Dimension = this,
                        IsDatabaseMember = false,
                        CodeValue = codeValue,
                        CaptionValue = captionValue
                    };
                    membersByCodeValue.Add(codeValue, attributeMember);
                }

                return attributeMember;
            }
        }
    }
}
