/*
 * Blazor body of the single-member dialog. After the first render it loads members through the
 * view model's query under a wait cursor, groups them by code and caption, and filters them by the
 * search text into membersToDisplay. Editing the search text only refilters the grouped list in
 * memory, whereas toggling inactive members reruns the query. Radio selections are written
 * straight into the shared view model. OK and Cancel cancel the query's token and close the modal
 * through the container's reference, after which the factory reads SelectedMember.
 */
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.SharedClientServices.MemberSelection;
using QuasaRia.SharedClientServices.MemberSelection.MemberGrouping;
using QuasaRia.WebReader.Components.DependencyInjection;
using QuasaRia.WebReader.Components.ErrorHandling;
using QuasaRia.WebReader.Components.RadioSelectList;
using QuasaRia.WebReader.Components.WaitCursor;
using QuasaRia.Core.Threading;

namespace QuasaRia.WebReader.Components.MemberSelection.SingleMemberSelection
{
    /// <summary>
    /// modal dialog to allow the user to select a member from the members in a dimension.
    /// </summary>
    public partial class SingleMemberSelectionModalContent : QuasaRiaServicesComponentBase
    {
        [Inject]
        private WaitCursorService waitCursorService { get; set; } = null!;

        /// <summary>
        /// Given to every member query. OK and Cancel cancel it, so a query still in progress sees
        /// cancellation when the dialog closes.
        /// </summary>
        private ThreadCancellationToken threadCancellationToken = new ThreadCancellationToken();

        /// <summary>
        /// Receives load failures; it is dereferenced with ! in the catch, so it must be assigned
        /// before any load can fail.
        /// </summary>
        private CustomErrorBoundary? customErrorBoundaryComponent;

        [CascadingParameter]
        private BlazoredModalInstance BlazoredModal { get; set; } = null!;

        [Parameter]
        [EditorRequired]
        public SingleMemberSelectionViewModel ViewModel { get; set; } = null!;

        [Parameter]
        [EditorRequired]
        public ModalReferenceContainer ModalReferenceContainer { get; set; } = null!;

        /// <summary>
        /// Acts only on a real change; it refilters the already loaded, grouped members without
        /// querying again.
        /// </summary>
        private string? SearchInput
        {
            get => this.ViewModel.SearchInput;

            set
            {
                if (this.ViewModel.SearchInput != value)
                {
                    this.ViewModel.SearchInput = value;
                    this.FilterGroupedMembersFromSearchAndUpdateMembersToDisplay();
                    this.StateHasChanged();
                }
            }
        }

        /// <summary>
        /// The query reads the flag when it runs, so the view model is updated before the reload
        /// starts. The reload is queued on the renderer without awaiting it. The first
        /// StateHasChanged shows the new toggle state at once, and the one inside the callback
        /// shows the reloaded list.
        /// </summary>
        private bool IncludeInactiveMembers
        {
            get => this.ViewModel.IncludeInactiveMembers;

            set
            {
                if (this.ViewModel.IncludeInactiveMembers != value)
                {
                    this.ViewModel.IncludeInactiveMembers = value;
                    _ = this.InvokeAsync(async () =>
                    {
                        await this.LoadMembersGroupAndFilter();
                        this.StateHasChanged();
                    });
                    this.StateHasChanged();
                }
            }
        }

        /// <summary>
        /// True until a load completes without error; the markup can use it to show a loading
        /// state.
        /// </summary>
        private bool loadingMembers = true;
        private IEnumerable<Member> allAvailableMembersUngrouped = new List<Member>();
        private IEnumerable<Member> allAvailableMembersGrouped = new List<Member>();
        private IList<Member> membersToDisplay = new List<Member>();

        /// <summary>
        /// Loading only after the first render lets the dialog appear before the query runs. The
        /// explicit StateHasChanged is needed to show the loaded members.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender == true)
            {
                await this.LoadMembersGroupAndFilter();
                this.StateHasChanged();
            }
        }

        private async Task LoadMembersGroupAndFilter()
        {
            try
            {
                // The wait cursor is disposed when the block exits, including when the query or
                // grouping throws.
                await using (var webWaitCursor = await this.waitCursorService.CreateWebWaitCursor())
                {
                    this.allAvailableMembersUngrouped = this.ViewModel.GetMembersQuery(this.threadCancellationToken);
                    this.GroupAndFilterFromSearchAvailableMembers();
                    this.loadingMembers = false;
                }
            }
            catch (Exception ex)
            {
                await this.customErrorBoundaryComponent!.NotifyErrorAsync(ex);
            }
        }

        private void OkButton_Click()
        {
            // Cancels before closing so a running query is signalled first; CancelButton_Click
            // follows the same order.
            this.threadCancellationToken.Cancel();

            var modalResult = ModalResult.Ok();
            this.ModalReferenceContainer.ModalReference!.Close(modalResult);
        }

        private void CancelButton_Click()
        {
            this.threadCancellationToken.Cancel();

            var modalResult = ModalResult.Cancel();
            this.ModalReferenceContainer.ModalReference!.Close(modalResult);
        }

        /// <summary>
        /// A deselection clears SelectedMember, and the factory then returns an empty confirmed
        /// list.
        /// </summary>
        private void AvailableMembers_ItemSelected(RadioSelectListSelectedEventArgs<Member> eventArgs)
        {
            if (eventArgs.IsSelected is true)
            {
                this.ViewModel.SelectedMember = eventArgs.Item;
            }
            else
            {
                this.ViewModel.SelectedMember = null;
            }
        }

        private void GroupAndFilterFromSearchAvailableMembers()
        {
            // Wraps each loaded member for grouping against the view model's dimension and keeps
            // the Member behind each group. It then reapplies the current search text.
            var groupedMembersResult = GroupMembersByCodeCaption
                .Group(new GroupMembersRequest(this.allAvailableMembersUngrouped.Select(x => new GroupedMemberInterim(x)), this.ViewModel.Dimension, true, true));

            this.allAvailableMembersGrouped = groupedMembersResult.GroupedMembers.Select(x => x.Member);

            this.FilterGroupedMembersFromSearchAndUpdateMembersToDisplay();
        }

        private void FilterGroupedMembersFromSearchAndUpdateMembersToDisplay()
        {
            // ToList fixes the display list, so it changes only when this method runs again.
            this.membersToDisplay = this.allAvailableMembersGrouped
                .Where(member => MemberFilters.SearchFilter(member, this.ViewModel.SearchInput))
                .ToList();
        }
    }
}
