/*
 * Variable member that stands for another member. RelatedMember is the serialized target, and
 * EffectiveMember is an unserialized override that falls back to it. Caption evaluation,
 * selection, storage members and containment are delegated to the effective member, while
 * CompareTo uses the related member. ResetNonPersistables restores the related member and the skip
 * selection after loading, then hands this variable to the report's VariablesPlugin with a null
 * effective member. UpdateVariableValue copies settings from an equal but non-equivalent variable,
 * and GetControllingMember walks chains of these variables to the last one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Helpers;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Reports.Parsers.Elements;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Captions;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Serialization.Reports;
using QuasaRia.Core.Validation;
using Newtonsoft.Json;

namespace QuasaRia.Core.Olap.Elements.Members.Variables
{
    [JsonObject(MemberSerialization.OptIn)]
    [Description("Related Member Variable")]
    public class RelatedMemberVariableMember : Member, IVariableMember, IHasCaption
    {
        [JsonProperty]
        private string name;

        [JsonProperty]
        private Member relatedMember;

        [JsonProperty]
        private string caption;

        /// <summary>
        /// Its Dimension is not serialized, so it is set from this member's Dimension, both in the
        /// Dimension setter and after a reset.
        /// </summary>
        [JsonProperty]
        private SingleDimensionSelection offsetMembersToSkip = new SingleDimensionSelection();

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        private bool visibleInSimpleVariablesView;

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        private bool editableInSelections;

        [JsonProperty]
        private int memberShiftValue;

        /// <summary>
        /// A fresh id is created for each new instance, and deserialization replaces it with the
        /// stored value. Clone keeps it, so RegenerateLibraryObjectId is how a copy gets its own
        /// id.
        /// </summary>
        [JsonProperty]
        private Guid id = Guid.NewGuid();

        /// <summary>
        /// Not serialized; while it is null, the related member is in effect.
        /// </summary>
        private Member effectiveMember;

        public override Dimension Dimension
        {
            get => base.Dimension;
            set
            {
                base.Dimension = value;

                // A null dimension is stored on this member but not pushed to the skip selection,
                // which keeps its previous dimension.
                if (value != null)
                {
                    // this is not serialized, so we must explicitly set it here
                    offsetMembersToSkip.Dimension = value;
                }
            }
        }

        public string Name
        {
            get => name;
            set 
            {
                // Only a changed name rewrites CodeValue and UniqueName. Dimension must already be
                // set, because the unique name is built from it.
                if (name != value)
                {
                    name = value;

                    this.CodeValue = new Variant(name);
                    this.UniqueName = this.Dimension.CreateChildUniqueName(name);
                }
            }
        }

        public string Caption
        {
            get => caption;

            set => caption = value;
        }

        public Member RelatedMember
        {
            get => relatedMember;
            
            set 
            { 
                // Null is rejected here; deserialization can still fill the field directly.
                Contract.RequiresNotNull(value, nameof(value)); 
                relatedMember = value;
            }
        }

        public Member EffectiveMember
        {
            // Falls back to the related member whenever no effective member has been set.
            get => effectiveMember ?? relatedMember;
            set => effectiveMember = value;
        }

        public override IEnumerable<Member> EffectiveMembers => EffectiveMember.Yield();

        public int MemberShiftValue
        {
            get => memberShiftValue;

            set => memberShiftValue = value;
        }

        public SingleDimensionSelection OffsetMembersToSkip => offsetMembersToSkip;

        public bool VisibleInSimpleVariablesView
        {
            get => visibleInSimpleVariablesView;

            set => visibleInSimpleVariablesView = value;
        }

        public bool EditableInSelections
        {
            get => editableInSelections;
            
            set => editableInSelections = value;
        }

        public override bool CanOverrideCaptionInMemberCaptionsScreen => false;

        /// <summary>
        /// Follows the override when one is set, otherwise gives the related member's code.
        /// </summary>
        public Variant VariableValue => EffectiveMember.CodeValue;

        public Guid Id => id;

        public override bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            // Nothing below runs when the base reset fails.
            bool success = base.ResetNonPersistables(args);

            if (success)
            {
                Contract.RequiresNotNull(relatedMember, nameof(relatedMember));

                success = relatedMember.ResetNonPersistables(args);
                // The skip selection is reset even if the related member's reset failed, because
                // it is evaluated before "&& success".
                success = offsetMembersToSkip.ResetNonPersistables(args) && success;
                // Reapplied because the selection's dimension is not serialized.
                offsetMembersToSkip.Dimension = Dimension;

                if (success)
                {
                    // The args must be OlapResetNonPersistablesEventArgs; any other type throws
                    // InvalidCastException here.
                    var report = ((OlapResetNonPersistablesEventArgs)args).Report;
                    var variablesPlugin = report.PluginManager.Get<VariablesPlugin>();
                    // Passes this variable with a null effective member to the report's
                    // VariablesPlugin.
                    variablesPlugin.SetEffectiveMember(this, null);
                }
            }

            return success;
        }

        public override Variant EvaluateMemberCaption(MemberCaption memberCaption)
        {
            return EffectiveMember.EvaluateMemberCaption(memberCaption);
        }

        public string Description(DescriptionType descriptionType)
        {
            string description = string.Empty;

            // VariableCaptionAndValue appends the result of EvaluateMemberCaption() in
            // parentheses, so caption Year with value 2017 gives "Year (2017)"; any other type
            // returns an empty string.
            switch (descriptionType)
            {
                case DescriptionType.VariableCaption:
                    description = Caption;
                    break;

                case DescriptionType.VariableCaptionAndValue:
                    description = Caption + " (" + EvaluateMemberCaption() + ")";
                    break;
            }

            return description;
        }

        public override int CompareTo(object obj)
        {
            // Orders by the related member, not by the effective one.
            return relatedMember.CompareTo(obj);
        }

        public override void CopyFrom(OlapElement other)
        {
            Contract.RequiresNotNull(other, nameof(other));

            base.CopyFrom(other);

            if (other is RelatedMemberVariableMember m)
            {
                Contract.RequiresNotNull(m.RelatedMember,nameof(RelatedMember));

                // Both targets are cloned. Because other's EffectiveMember falls back to its
                // related member, this member ends up with an explicit effective member even when
                // other had none.
                RelatedMember = (Member)m.RelatedMember.Clone();
                EffectiveMember = (Member)m.EffectiveMember.Clone();
            }
        }

        public override Member SelectionMember()
        {
            // A related member is required even though it is the effective member that gets
            // resolved.
            Contract.RequiresNotNull(relatedMember, nameof(relatedMember));
            return EffectiveMember.SelectionMember();
        }

        public override IEnumerable<Member> StorageMembers()
        {
            Contract.RequiresNotNull(relatedMember, nameof(relatedMember));
            return EffectiveMember.StorageMembers();
        }

        public override object Clone()
        {
            // MemberwiseClone copies id and the simple fields. The member references and the skip
            // selection are then cloned, so the copy shares none of them, and through the fallback
            // the clone gets an explicit effective member.
            var clone = (RelatedMemberVariableMember)MemberwiseClone();

            clone.RelatedMember = (Member)RelatedMember?.Clone();
            clone.EffectiveMember = (Member)EffectiveMember?.Clone();
            clone.offsetMembersToSkip = (SingleDimensionSelection)offsetMembersToSkip.Clone();

            return clone;
        }

        public override bool Contains(Member member, RelatedMemberVariableComparison comparison = RelatedMemberVariableComparison.EffectiveMember)
        {
            bool success = false;

            // Exact tests this variable member itself, EffectiveMember tests the member it stands
            // for, and Both tries the variable first and then its effective member.
            switch (comparison)
            {
                case RelatedMemberVariableComparison.Exact:
                {
                    success = base.Contains(member, comparison);
                }
                break;

                case RelatedMemberVariableComparison.EffectiveMember:
                {
                    if (EffectiveMember != null)
                    {
                        success = EffectiveMember.Contains(member, comparison);
                    }
                }
                break;

                case RelatedMemberVariableComparison.Both:
                {
                    success = base.Contains(member, comparison);

                    if (!success)
                    {
                        if (EffectiveMember != null)
                        {
                            success = EffectiveMember.Contains(member, comparison);
                        }
                    }
                }
                break;

                default:
                    // Any comparison value outside the three handled cases throws.
                    throw new ArgumentOutOfRangeException(nameof(comparison), comparison, "Invalid comparison type for RelatedMemberVariableMember.Contains()");
            }    

            return success;
        }

        public override bool UpdateVariableValue(IVariableMember other)
        {
            bool updated = false;

            // Updates only from a RelatedMemberVariableMember that is == to this one but differs
            // in some setting according to AreEquivalent; in every other case it returns false.
            if (other is RelatedMemberVariableMember m && 
                m == this &&
                !AreEquivalent(m))
            {
                // References are taken as they are, not cloned, so afterwards both variables share
                // the same related member, effective member and skip selection. Name, unique name
                // and id are not copied.
                RelatedMember = m.RelatedMember;
                EffectiveMember = m.EffectiveMember;
                caption = m.caption;
                captionOverride = m.captionOverride;
                visibleInSimpleVariablesView = m.visibleInSimpleVariablesView;
                editableInSelections = m.editableInSelections;
                memberShiftValue = m.memberShiftValue;
                offsetMembersToSkip = m.offsetMembersToSkip;

                updated = true;
            }
            
            return updated;
        }

        public bool AreEquivalent(RelatedMemberVariableMember other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Related members are compared through their selection members. The raw effective
            // fields are compared the same way with null-safe access, so two unset effective
            // members count as equal.
            if (UniqueName != other.UniqueName ||
                caption != other.caption ||
                captionOverride != other.captionOverride ||
                relatedMember.SelectionMember() != other.relatedMember.SelectionMember() ||
                effectiveMember?.SelectionMember() != other.effectiveMember?.SelectionMember() ||
                visibleInSimpleVariablesView != other.visibleInSimpleVariablesView ||
                editableInSelections != other.editableInSelections ||
                memberShiftValue != other.memberShiftValue || !offsetMembersToSkip.AreEquivalent(other.offsetMembersToSkip))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Recursively iterate through RelatedMemberVariableMember.RelatedMember to find
        /// the controlling member in a hierarchy of RelatedMemberVariableMember.
        /// </summary>
        public RelatedMemberVariableMember GetControllingMember()
        {
            RelatedMemberVariableMember controllingMember = this;

            // Follows RelatedMember while it is another RelatedMemberVariableMember. If A points
            // to B, B points to C, and C's related member is an ordinary member, both A and B
            // return C.
            if (RelatedMember is RelatedMemberVariableMember m)
            {
                controllingMember = m.GetControllingMember();
            }

            return controllingMember;
        }

        /// <summary>
        /// Caption overrides are ignored for this member.
        /// </summary>
        public override void SetCaptionOverride(string caption)
        {
        }

        public void RegenerateLibraryObjectId()
        {
            id = Guid.NewGuid();
        }
    }
}
