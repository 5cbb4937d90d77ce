/*
 * Base class for variable dimensions: holds the variable members as a serialized list, replaced
 * wholesale through SetMembers. Clone and CopyFrom clone each member. ResetNonPersistables resets
 * every member and combines their results. Defaults to string data shown as a list control.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Serialization.Reports;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.Core.Olap.Elements.Dimensions.Variables
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class VariableDimension : Dimension
    {
        [JsonProperty]
        public IEnumerable<IVariableMember> Members { get; private set; } = Enumerable.Empty<IVariableMember>();

        public VariableDimension()
        {
            DataSourceDataType = typeof(string);
            ControlType = Controls.ControlType.List;
        }

        public void SetMembers(IEnumerable<IVariableMember> members)
        {
            Contract.RequiresNotNull(members, nameof(members));
            // Copies into a new list, so later changes to the caller's sequence do not affect
            // Members.
            Members = new List<IVariableMember>(members);
        }

        public override object Clone()
        {
            var result = (VariableDimension)base.Clone();
            var newMembers = new List<VariableMember>();
            foreach (var member in Members)
            {
                // The cast requires every member to derive from VariableMember. Each clone is
                // reparented to the new dimension rather than the source.
                var memberClone = (VariableMember)member.Clone();
                memberClone.Dimension = result;
                newMembers.Add(memberClone);
            }

            result.Members = newMembers;
            return result;
        }

        public override void CopyFrom(OlapElement other)
        {
            base.CopyFrom(other);
            // A non-VariableDimension argument makes this cast throw.
            VariableDimension otherVariable = (VariableDimension)other;
            this.Caption = otherVariable.Caption;
            this.Members = new List<IVariableMember>(otherVariable.Members.Select(v => (VariableMember)v.Clone()));
        }

        public override Member CreateNonDatabaseMember(Variant codeValue, Variant captionValue)
        {
            throw new System.NotImplementedException();
        }

        public virtual bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            bool result = true;
            foreach (var member in Members)
            {
                // The member call comes first so every member is reset even after one fails. For
                // example, results false then true still reset the second member, and the total
                // stays false.
                result = member.ResetNonPersistables(args) && result;
            }

            return result;
        }
    }
}
