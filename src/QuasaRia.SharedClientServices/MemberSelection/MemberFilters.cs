/*
 * Provides two member predicates for member pickers: one for text search, and one that decides
 * which members appear in report selections.
 */
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using System;
using QuasaRia.Core.Helpers;

namespace QuasaRia.SharedClientServices.MemberSelection
{
    public static class MemberFilters
    {
        /// <summary>
        /// A blank or whitespace search matches every member. Text containing wildcards is matched
        /// against the member's code value as a string, and plain text is passed to the member's
        /// own ContainsSearchText.
        /// </summary>
        public static bool SearchFilter(Member member, string searchText)
        {
            if (string.IsNullOrWhiteSpace(searchText))
            {
                return true;
            }
            else
            {
                if (WildCardHelper.HasWildcards(searchText))
                {
                    return WildCardHelper.IsMatch(member.CodeValue.GetValueAsString(), searchText);
                }
                else
                {
                    return member.ContainsSearchText(searchText);
                }
            }
        }

        /// <summary>
        /// Calculated members pass only when the user owns them, and every member must also be
        /// Visible.
        /// </summary>
        public static Func<Member, bool> ReportSelectionsMemberFilter = member =>
        {
            bool isVisible = true;
            if (member is CalculatedMember calcMember)
            {
                isVisible = calcMember.Owner == CalculationOwner.User;
            }
            isVisible = isVisible && member.Visible;

            return isVisible;
        };
    }
}
