/*
 * A variable member that stands for a selection of members in one dimension. Setting the dimension
 * or resetting non-persistables keeps the inner selection on the same dimension, and naming the
 * member derives both its code value and unique name. Clone and CopyFrom give the copy its own
 * selection, while a variable update takes over the other's selection reference. Containment and
 * effective members are answered from the selection, and caption overrides set through the public
 * setter are ignored.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Serialization.Reports;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;

namespace QuasaRia.Core.Olap.Elements.Members.Variables
{
    //<summary>
    //Member set variable allows users to define a custom member that is represented by a collection of dimension members.  
    //For example, this variable could be utilized to represent all of the "childless" accounts.
    //</summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Description("Member Set Variable")]
    public class MemberSetVariableMember : VariableMember
    {
        [JsonProperty] private string name;
        [JsonProperty] private string caption;
        [JsonProperty] private SingleDimensionSelection memberSet = new SingleDimensionSelection();

        [JsonProperty] private Guid id = Guid.NewGuid();

        public override Dimension Dimension
        {
            get => base.Dimension;
            set
            {
                base.Dimension = value;

                // A null dimension is not pushed into the selection, which keeps its previous
                // dimension.
                if (value != null)
                {
                    memberSet.Dimension = value;
                }
            }
        }

        public override string Name
        {
            get => name;
            set
            {
                if (name != value)
                {
                    name = value;
                    CodeValue = new Variant(name);
                    // Dimension must already be set when the name changes, because it builds the
                    // unique name.
                    UniqueName = Dimension.CreateChildUniqueName(name);
                }
            }
        }

        public string Caption { get => caption; set => caption = value; }

        public SingleDimensionSelection MemberSet => memberSet;

        /// <summary>
        /// Flattens the selected members' own effective members, so a nested set variable expands
        /// to its underlying members.
        /// </summary>
        public override IEnumerable<Member> EffectiveMembers => MemberSet.SelectedMembers.SelectMany(m => m.EffectiveMembers);

        public override bool CanOverrideCaptionInMemberCaptionsScreen => false;

        public override Variant VariableValue => Variant.Null;

        public Guid Id => id;

        public override bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            var success = base.ResetNonPersistables(args);

            if (success)
            {
                success = memberSet.ResetNonPersistables(args);
                // Runs after the base reset has re-resolved Dimension, so the selection ends up on
                // the resolved instance.
                memberSet.Dimension = Dimension;
            }

            return success;
        }

        public override void CopyFrom(OlapElement other)
        {
            Contract.RequiresNotNull(other, nameof(other));

            base.CopyFrom(other);

            var otherVariable = other as MemberSetVariableMember;

            if (otherVariable != null)
            {
                Contract.RequiresNotNull(otherVariable.MemberSet, nameof(otherVariable.MemberSet));
                // The other's selection is cloned, not shared, so later edits to either one do not
                // affect the other.
                memberSet = (SingleDimensionSelection) otherVariable.MemberSet.Clone();
            }
        }

        public override object Clone()
        {
            var clone = (MemberSetVariableMember) MemberwiseClone();

            // The selection is cloned again because a memberwise clone would share it. The id is
            // copied as-is, so the clone keeps the same library id until it is regenerated.
            clone.memberSet = (SingleDimensionSelection) memberSet.Clone();

            return clone;
        }

        public override bool Contains(Member member, RelatedMemberVariableComparison comparison = RelatedMemberVariableComparison.EffectiveMember)
        {
            return memberSet.Contains(member, comparison);
        }

        /// <summary>
        /// Intentionally empty, so the caption override changes only through UpdateVariableValue.
        /// </summary>
        public override void SetCaptionOverride(string caption) { }

        public void RegenerateLibraryObjectId() { id = Guid.NewGuid(); }

        public override bool UpdateVariableValue(IVariableMember other)
        {
            var success = false;

            var otherVariable = other as MemberSetVariableMember;

            // Copies only when the other variable equals this one under the == in use (same unique
            // name, ignoring case) and differs in content; an equivalent source reports no change.
            if (otherVariable != null && otherVariable == this && !AreEquivalent(otherVariable))
            {
                caption = otherVariable.caption;
                captionOverride = otherVariable.captionOverride;
                // The selection is taken by reference here, unlike CopyFrom, so both variables
                // share one selection afterwards.
                memberSet = otherVariable.memberSet;
                success = true;
            }

            return success;
        }

        public bool AreEquivalent(MemberSetVariableMember other)
        {
            // The unique name comparison uses string ==, which is ordinal and case-sensitive, and
            // the member sets are compared by their own equivalence rule.
            return ReferenceEquals(this, other)
                   || (UniqueName == other.UniqueName
                       && caption == other.Caption
                       && captionOverride == other.captionOverride
                       && memberSet.AreEquivalent(other.memberSet));
        }
    }
}
