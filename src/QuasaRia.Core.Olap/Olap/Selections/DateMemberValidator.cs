/*
 * Decides whether a member can stand for a date: TodayMember passes, a range passes only if both
 * its ends pass, a related-member variable is judged by its effective member, and any other member
 * needs an error-free code value that converts to a DateTime.
 */
namespace QuasaRia.Core.Olap.Selections
{
    using Elements.Members;
    using Elements.Members.Data.Values.Dates;
    using Elements.Members.Scoped.Ranges;
    using Elements.Members.Variables;

    public static class DateMemberValidator
    {
        public static bool IsValid(Member member)
        {
            if (member == null)
                return false;

            if (member is TodayMember)
                return true;

            var rangeMember = member as RangeMember;
            if (rangeMember != null)
            {
                return IsValid(rangeMember.StartMember) &&
                       IsValid(rangeMember.EndMember);
            }

            var rvmVariable = member as RelatedMemberVariableMember;
            if (rvmVariable != null)
                member = rvmVariable.EffectiveMember;

            if (member.CodeValue.HasError)
                return false;

            // Any exception from the conversion counts as invalid instead of being passed on.
            try
            {
                member.CodeValue.GetValueAsDateTime();
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
