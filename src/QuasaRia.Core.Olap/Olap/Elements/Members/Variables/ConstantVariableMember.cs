/*
 * A variable member whose value is a stored Variant. Updates and copies take that value only from
 * a constant variable that compares equal to this one.
 */
using QuasaRia.Core.Data;
using Newtonsoft.Json;

namespace QuasaRia.Core.Olap.Elements.Members.Variables
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ConstantVariableMember : VariableMember
    {
        [JsonProperty]
        public Variant Value { get; set; }

        public override Variant VariableValue => Value;

        public override bool CanOverrideCaptionInMemberCaptionsScreen => false;

        public override void CopyFrom(OlapElement other)
        {
            base.CopyFrom(other);

            var otherMember = other as ConstantVariableMember;

            UpdateVariableValue(otherMember);
        }

        public override bool UpdateVariableValue(IVariableMember variable)
        {
            var success = false;

            var constantVariable = variable as ConstantVariableMember;

            // A constant variable that does not compare equal under == leaves the value untouched
            // and returns false, as does a non-constant variable.
            if (constantVariable != null && constantVariable == this)
            {
                Value = constantVariable.Value;
                success = true;
            }

            return success;
        }
    }
}
