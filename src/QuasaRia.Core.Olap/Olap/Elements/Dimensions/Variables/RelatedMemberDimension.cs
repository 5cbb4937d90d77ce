/*
 * Wraps a single related-member variable member that supplies the unique name, caption and Id, and
 * ignores their setters. The related dimension is that of the member's effective member. Setting
 * VariableMember makes it the only member and stores its unique name in the base class. Clone and
 * CopyFrom both go through that setter.
 */
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Library;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace QuasaRia.Core.Olap.Elements.Dimensions.Variables
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class RelatedMemberDimension : VariableDimension, ILibraryObject
    {
        [JsonProperty]
        protected RelatedMemberVariableMember variableMember;

        public RelatedMemberVariableMember VariableMember
        {
            get => variableMember;
            set
            {
                variableMember = value;
                if (variableMember != null)
                {
                    SetMembers(variableMember.Yield());
                    // Copies the member-derived name into the base storage; skipped when null is
                    // assigned.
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
        /// Null when either the variable member or its effective member is missing.
        /// </summary>
        public Dimension RelatedDimension => VariableMember?.EffectiveMember?.Dimension;

        public Guid Id => VariableMember?.Id ?? Guid.Empty;


        /// <summary>
        /// Unlike Id, this reads VariableMember without a null check, so a member must be set
        /// first.
        /// </summary>
        public IEnumerable<string> RequiredDimensions => VariableMember.Dimension.UniqueName.Yield();

        public override object Clone()
        {
            var result = (RelatedMemberDimension)this.MemberwiseClone();
            // The shallow copy shares other fields; only the variable member is cloned and
            // installed as the clone's single member.
            result.VariableMember = (RelatedMemberVariableMember)VariableMember?.Clone();
            return result;
        }

        public override void CopyFrom(OlapElement other)
        {
            base.CopyFrom(other);
            if (other is RelatedMemberDimension otherRelatedMemberDimension)
            {
                // The other dimension's member instance is shared rather than cloned.
                VariableMember = otherRelatedMemberDimension.VariableMember;
            }
        }

        public void RegenerateLibraryObjectId()
        {
            VariableMember?.RegenerateLibraryObjectId();
        }
    }
}
