/*
 * Wraps a single member-set variable member and derives the unique name, caption and Id from it,
 * ignoring their setters. Setting VariableMember makes it the only member and copies its unique
 * name into the base storage. Clone and CopyFrom go through that setter, so the same rules apply
 * to copies.
 */
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Library;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.Core.Olap.Elements.Dimensions.Variables
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class MemberSetVariableDimension : VariableDimension, ILibraryObject
    {
        [JsonProperty]
        protected MemberSetVariableMember variableMember;

        public MemberSetVariableMember VariableMember
        {
            get => variableMember;
            set
            {
                variableMember = value;
                if (variableMember != null)
                {
                    // A null assignment skips this block, so Members and the stored base name keep
                    // their previous values.
                    SetMembers(variableMember.Yield());
                    base.UniqueName = UniqueName;
                }
            }
        }

        public override string UniqueName
        {
            get => VariableMember?.UniqueName;
            set { }  // ignore setter; this is automatically generated and should not be manually set
        }

        public override string Caption
        {
            get => VariableMember?.Caption;
            set { }  // ignore setter; this is automatically generated and should not be manually set
        }

        /// <summary>
        /// Guid.Empty when no member is set.
        /// </summary>
        public Guid Id => VariableMember?.Id ?? Guid.Empty;

        /// <summary>
        /// Empty when no member is set; otherwise the single unique name of the dimension the
        /// member belongs to.
        /// </summary>
        public IEnumerable<string> RequiredDimensions => VariableMember == null ? Enumerable.Empty<string>() : VariableMember.Dimension.UniqueName.Yield();

        public Dimension RelatedDimension => VariableMember?.Dimension;

        public override object Clone()
        {
            var result = (MemberSetVariableDimension)this.MemberwiseClone();
            // MemberwiseClone bypasses the base Clone. The clone gets a cloned member through the
            // setter, which resets its member list.
            result.VariableMember = (MemberSetVariableMember)VariableMember?.Clone();
            return result;
        }

        public override void CopyFrom(OlapElement other)
        {
            base.CopyFrom(other);
            if (other is MemberSetVariableDimension otherMemberSetVariableDimension)
            {
                // The other dimension's member object is shared, not cloned.
                VariableMember = otherMemberSetVariableDimension.VariableMember;
            }
        }

        public void RegenerateLibraryObjectId()
        {
            // The Id comes from the member, so its regeneration changes this dimension's Id too.
            VariableMember?.RegenerateLibraryObjectId();
        }
    }
}
