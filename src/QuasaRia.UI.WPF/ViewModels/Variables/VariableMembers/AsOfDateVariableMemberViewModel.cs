/*
 * Exposes an as-of-date variable member for editing, with AsOfDate reading and writing the wrapped
 * member's date directly and raising no change notification. The member is valid for every variant
 * type, since ValidateVariantType returns true unconditionally.
 */
using System;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.UI.WPF.Helpers.Selections;

namespace QuasaRia.UI.WPF.ViewModels.Variables.VariableMembers
{
    public class AsOfDateVariableMemberViewModel : VariableMemberViewModel
    {
        private AsOfDateVariableMember member;

        public DateTime AsOfDate
        {
            get { return member.AsOfDate; }
            set { member.AsOfDate = value; }
        }

        public AsOfDateVariableMemberViewModel(AsOfDateVariableMember member, Dimension dimension) : base(member, dimension)
        {
            this.member = member;

        }

        public override bool ValidateVariantType(Core.Data.VariantType variantType)
        {
            return true;
        }
    }
}
