/*
 * Wraps one non-null Member with a mutable checked flag and a group count starting at 1, so an
 * entry stands for itself until grouping sets a larger count.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Members;

namespace QuasaRia.SharedClientServices.MemberSelection.MemberGrouping
{
    public class GroupedMemberInterim
    {
        public int GroupCount { get; set; } = 1;

        public Member Member { get; }
        
        public bool IsChecked { get; set; }

        public GroupedMemberInterim(Member member): this(member, false) { }

        public GroupedMemberInterim(Member member, bool isChecked)
        {
            Contract.RequiresNotNull(member, nameof(member));
            Member = member;
            IsChecked = isChecked;
        }
    }
}
