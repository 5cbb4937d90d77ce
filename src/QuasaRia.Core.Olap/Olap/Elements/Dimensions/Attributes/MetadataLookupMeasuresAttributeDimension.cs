/*
 * Measures attribute dimension that caches its members by code value, handing back the existing
 * member when a code repeats. Every creation overload shares one get-or-create routine that makes
 * non-database members holding both a code and a caption. Clones and copies start with an empty
 * cache and MembersLoaded cleared.
 */
using System.Collections.Generic;
using QuasaRia.Core.Data;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Data.Values;
using Newtonsoft.Json;

namespace QuasaRia.Core.Olap.Elements.Dimensions.Attributes
{
    [JsonObject(MemberSerialization.OptIn)]
    public class MetadataLookupMeasuresAttributeDimension : MeasuresAttributeDimension, IDimensionHasMetadataLookup
    {
        private Dictionary<Variant, MetadataLookupAttributeMember> membersByCodeValue = new();

        /// <summary>
        /// Selects both code and caption columns instead of the base code-only selection.
        /// </summary>
        public MetadataLookupMeasuresAttributeDimension() =>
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
        /// The caption is stored only when the code is first seen; later calls return the existing
        /// member as it is.
        /// </summary>
        public override Member CreateNonDatabaseMember(Variant codeValue, Variant captionValue)
        {
            return GetOrCreateMemberFromCode(ref codeValue, ref captionValue);
        }

        public override AttributeMember CreateMember(Variant codeValue)
        {
            // The code is passed as the caption too, so a code of 7 gives a member captioned 7.
            return GetOrCreateMemberFromCode(ref codeValue, ref codeValue);
        }

        /// <summary>
        /// The cached member is cast with as, so a T it does not match returns null rather than
        /// throwing.
        /// </summary>
        public override T CreateMember<T>(Variant codeValue) where T : class => GetOrCreateMemberFromCode(ref codeValue,
            ref codeValue) as T;

        public override object Clone()
        {
            MetadataLookupMeasuresAttributeDimension clone = (MetadataLookupMeasuresAttributeDimension)base.Clone();
            clone.membersByCodeValue = new Dictionary<Variant, MetadataLookupAttributeMember>();
            // A clone owns a separate empty cache and reports its members as not loaded.
            clone.MembersLoaded = false;
            return clone;
        }

        public override void CopyFrom(OlapElement other)
        {
            base.CopyFrom(other);
            // The cache is reset only when copying from this same type.
            if (other is MetadataLookupMeasuresAttributeDimension)
            {
                membersByCodeValue = new Dictionary<Variant, MetadataLookupAttributeMember>();
                MembersLoaded = false;
            }
        }

        private MetadataLookupAttributeMember GetOrCreateMemberFromCode(ref Variant codeValue,
            ref Variant captionValue)
        {
            // The raw code is the cache key; no conversion to the dimension's variant type happens
            // before lookup.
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
