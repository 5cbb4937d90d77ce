/*
 * A variable member that carries a part member and has no stored name of its own. Its unique name
 * is always derived from its dimension's unique name plus a fixed suffix, and setting the
 * dimension pushes that derived name into the base. Copying and variable updates share the other
 * variable's part member reference.
 */
using QuasaRia.Core.Data;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members.Data;
using QuasaRia.Core.Reports.Olap.Captions;
using Newtonsoft.Json;

namespace QuasaRia.Core.Olap.Elements.Members.Variables
{
    [JsonObject(MemberSerialization.OptIn)]
    public class BOMPartVariableMember : VariableMember
    {
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        private DimensionMember partMember;

        public DimensionMember PartMember
        {
            get => partMember;
            set => partMember = value;
        }

        public override string UniqueName
        {
            // The setter discards any value, so the unique name changes only when the dimension
            // changes.
            get => Dimension.UniqueName + "_BoMRootPart";

            set { }
        }

        public override Dimension Dimension
        {
            get => base.Dimension;
            set
            {
                base.Dimension = value;
                base.UniqueName = UniqueName;
            }
        }

        public override bool CanOverrideCaptionInMemberCaptionsScreen => false;

        public override void CopyFrom(OlapElement other)
        {
            base.CopyFrom(other);

            UpdateVariableValue(other as BOMPartVariableMember);
        }

        public override bool UpdateVariableValue(IVariableMember other)
        {
            var success = false;

            var otherReportDateMember = other as BOMPartVariableMember;
            if (otherReportDateMember != null)
            {
                partMember = otherReportDateMember.PartMember;
                success = true;
            }

            return success;
        }

        public override Variant EvaluateMemberCaption(MemberCaption memberCaption)
        {
            // The caption is built from the part member itself, so caption kind and overrides have
            // no effect.
            return new Variant(partMember);
        }
    }
}
