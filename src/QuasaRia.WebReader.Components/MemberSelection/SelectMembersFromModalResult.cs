/*
 * Outcome of a member-selection dialog, created only through its two factory methods. A confirmed
 * result carries a member sequence, which may be empty; a cancelled result carries null.
 */
using QuasaRia.Core.Olap.Elements.Members;

namespace QuasaRia.WebReader.Components.MemberSelection
{
    public class SelectMembersFromModalResult
    {
        private SelectMembersFromModalResult(IEnumerable<Member>? selectedMembers, bool confirmed)
        {
            this.SelectedMembers = selectedMembers;
            this.Confirmed = confirmed;
        }

        public static SelectMembersFromModalResult ConfirmedResult(IEnumerable<Member> selectedMembers)
        {
            return new SelectMembersFromModalResult(selectedMembers, true);
        }

        public static SelectMembersFromModalResult CancelledResult()
        {
            return new SelectMembersFromModalResult(null, false);
        }

        /// <summary>
        /// Null exactly when Confirmed is false, so check Confirmed before using it.
        /// </summary>
        public IEnumerable<Member>? SelectedMembers { get; }

        public bool Confirmed { get; }
    }
}
