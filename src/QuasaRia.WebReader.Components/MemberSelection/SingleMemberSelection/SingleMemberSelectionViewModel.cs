/*
 * Holds the state of the single-member dialog: the dimension, a selection seeded from the current
 * selection, the search text, the inactive-members flag, and the member query chosen once in the
 * constructor. With a refresh override, the query invokes that action with RefreshMembersEventArgs
 * carrying the cancellation token, and returns whatever the handler stored in MembersInDimension.
 * Otherwise it asks MemberHelper for the dimension's members in the report, including calculated
 * members and applying the settings' member filter.
 */
using QuasaRia.Core.Reports.Olap;
using QuasaRia.SharedClientServices.Helpers;
using QuasaRia.SharedClientServices.MemberSelection;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Threading;
using QuasaRia.Core.Olap.Elements.Members;

namespace QuasaRia.WebReader.Components.MemberSelection.SingleMemberSelection
{
    public class SingleMemberSelectionViewModel
    {
        public SingleMemberSelectionViewModel(SelectMembersSettings selectMembersSettings)
        {
            this.Dimension = selectMembersSettings.Dimension;
            // Only the first current member is kept; with an empty current selection the dialog
            // starts with nothing selected.
            this.SelectedMember = selectMembersSettings.CurrentSelectedMembers.FirstOrDefault();

            if (selectMembersSettings.RefreshMembersOverrideAction != null)
            {
                // The event args start without members, so the handler must fill
                // MembersInDimension during Invoke for the dialog to have members.
                this.GetMembersQuery = (cancellationToken) =>
                {
                    var eventArgs = new RefreshMembersEventArgs
                    {
                        CancellationToken = cancellationToken.CancellationToken,
                    };

                    selectMembersSettings.RefreshMembersOverrideAction.Invoke(eventArgs);
                    return eventArgs.MembersInDimension;
                };

                // Returning here skips the default query. An override therefore ignores
                // IncludeInactiveMembers and the member filter.
                return;
            }

            // Report, dimension, filter and the inactive flag are read at each call rather than in
            // the constructor, so toggling the flag in the dialog affects the next load.
            this.GetMembersQuery = (cancellationToken) =>
            {
                var report = selectMembersSettings.Report;
                var dimension = selectMembersSettings.Dimension;
                var memberFilter = selectMembersSettings.MemberFilter;
                var includeInactiveMembers = !this.IncludeInactiveMembers;
                var includeCalculatedMembers = true;
                return MemberHelper.GetMembersFromDimensionForReport(report, dimension, includeInactiveMembers, includeCalculatedMembers, cancellationToken.CancellationToken, memberFilter);
            };
        }

        /// <summary>
        /// Set once in the constructor; the content component calls it on the first load and on
        /// each inactive-members toggle.
        /// </summary>
        public Func<ThreadCancellationToken, IEnumerable<Member>> GetMembersQuery { get; }

        public Dimension Dimension { get; }

        public Member? SelectedMember { get; set; }

        public string? SearchInput { get; set; }

        public bool IncludeInactiveMembers { get; set; }

        public bool ShowIncludeInactiveMembersOption => ActiveAttributeHelper.ShowIncludeInactiveMembersOption(this.Dimension);
    }
}
