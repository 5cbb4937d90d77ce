/*
 * Renders a modal for moving members of a dimension from an available list into a selected list,
 * built by hand with RenderTreeBuilder inside a CustomErrorBoundary. Members load after the first
 * render. The current selection is copied, the dimension's members are fetched under a wait
 * cursor, grouped through GroupMembersByCodeCaption, and then filtered by the search text into
 * membersToDisplay. Typing in the search box re-runs only the filter step, while toggling the
 * inactive checkbox fetches and groups again. OK writes the working selection back to the view
 * model and closes with Ok. Cancel, the close icon and the backdrop set the selection to null and
 * close with Cancel; each cancels the fetch token first.
 */
using Blazored.Modal;
using Blazored.Modal.Services;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.SharedClientServices.MemberSelection;
using QuasaRia.SharedClientServices.MemberSelection.MemberGrouping;
using QuasaRia.WebReader.Components.DependencyInjection;
using QuasaRia.WebReader.Components.ErrorHandling;
using QuasaRia.WebReader.Components.MemberSelection.SingleMemberSelection;
using QuasaRia.WebReader.Components.WaitCursor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;

namespace QuasaRia.WebReader.Components.MemberSelection.MultipleMemberSelection
{
    public class MultipleMembersSelectionModalContent : QuasaRiaServicesComponentBase
    {
        /// <summary>
        /// Supplied as a cascading value by the Blazored modal host; only its Title is read here.
        /// </summary>
        [CascadingParameter]
        BlazoredModalInstance BlazoredModal { get; set; } = null!;

        [Parameter, EditorRequired]
        public MultipleMembersSelectionViewModel ViewModel { get; set; } = null!;

        /// <summary>
        /// Closing goes through ModalReferenceContainer.ModalReference rather than BlazoredModal,
        /// so this parameter must be set before OK or Cancel is clicked.
        /// </summary>
        [Parameter, EditorRequired]
        public ModalReferenceContainer ModalReferenceContainer { get; set; } = null!;

        [Inject]
        private WaitCursorService waitCursorService { get; set; } = null!;

        /// <summary>
        /// Assigned by AddComponentReferenceCapture during rendering, so it is only usable after
        /// the first render. That is one reason member loading waits for OnAfterRenderAsync.
        /// </summary>
        private CustomErrorBoundary customErrorBoundaryComponent = null!;

        /// <summary>
        /// The setter compares first, so binding the same value again does nothing. On a change it
        /// filters the already grouped list without fetching again, then re-renders.
        /// </summary>
        private string SearchInput
        {
            get => ViewModel.SearchInput;
            set
            {
                if (ViewModel.SearchInput != value)
                {
                    ViewModel.SearchInput = value;
                    FilterGroupedMembersFromSearchAndUpdateMembersToDisplay();
                    StateHasChanged();
                }
            }
        }

        /// <summary>
        /// Flipping this fetches the members again with the new flag value, then groups and
        /// re-filters them.
        /// </summary>
        private bool IncludeInactiveMembers
        {
            get => ViewModel.IncludeInactiveMembers;
            set
            {
                if (ViewModel.IncludeInactiveMembers != value)
                {
                    ViewModel.IncludeInactiveMembers = value;
                    // The fetch receives !value as its exclude-inactive argument, so checking the
                    // box (true) fetches with exclusion turned off.
                    allAvailableMembersUngrouped = MemberHelper.GetMembersFromDimensionForReport(ViewModel.Report, ViewModel.Dimension, !value, true, cancellationTokenSource.Token, ViewModel.MemberFilter);
                    GroupAndFilterFromSearchAvailableMembers();
                    StateHasChanged();
                }
            }
        }

        /// <summary>
        /// One source is shared by every fetch for the modal's lifetime. OK and Cancel both cancel
        /// it, so a fetch that is still using its token gets the cancellation request when the
        /// modal closes.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = new();

        /// <summary>
        /// Passed to CheckboxSelectList as ItemsLoading. It is cleared only after a successful
        /// first load, so it stays true if that load throws.
        /// </summary>
        private bool loadingMembers = true;
        /// <summary>
        /// Raw fetch result; it is kept so that the grouping step can be redone after a refetch.
        /// </summary>
        private IEnumerable<Member> allAvailableMembersUngrouped = new List<Member>();
        private IEnumerable<Member> allAvailableMembersGrouped = new List<Member>();
        /// <summary>
        /// Replaced with a new list on each filter pass rather than changed in place.
        /// </summary>
        private IList<Member> membersToDisplay = new List<Member>();
        /// <summary>
        /// Working copy of the selection. The same list instance is given to both the available and
        /// the selected panes, and it is written back to the view model only on OK.
        /// </summary>
        private IList<Member> selectedMembers = new List<Member>();

        /// <summary>
        /// The whole modal is the error boundary's child content, so exceptions passed to
        /// NotifyErrorAsync are shown in place of the modal body.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CustomErrorBoundary>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)BuildModal);
            builder.AddComponentReferenceCapture(2, component => customErrorBoundaryComponent = (CustomErrorBoundary)component);
            builder.CloseComponent();
        }

        private void BuildModal(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal show d-block animate__animated animate__fadeIn");
            builder.AddAttribute(2, "tabindex", "-1");
            builder.AddAttribute(3, "role", "dialog");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "modal-backdrop show");
            // A click on the backdrop behaves exactly like Cancel.
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButton_Click));
            builder.CloseElement();

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "modal-dialog modal-xl modal-fullscreen-xl-down");

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "modal-content");

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "modal-header");

            builder.OpenElement(13, "h4");
            builder.AddAttribute(14, "class", "title mx-auto");
            builder.AddContent(15, BlazoredModal.Title);
            builder.CloseElement();

            builder.OpenElement(16, "span");
            // Adding an attribute with no value renders "button" as a bare boolean attribute on
            // the span.
            builder.AddAttribute(17, "button");
            builder.AddAttribute(18, "class", "px-2 cursor-pointer hover-grow");
            builder.AddAttribute(19, "title", "Close");
            builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButton_Click));
            builder.AddMarkupContent(21, "<i class=\"fa-solid fa-xmark fa-lg\"></i>");
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "modal-body");

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "maincssgrid");

            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "availableItemsModifiers m-1");

            // The inactive checkbox is rendered only when the view model allows that option.
            if (ViewModel.ShowIncludeInactiveMembersOption)
            {
                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "form-check me-4");
                builder.AddAttribute(30, "title", "Show all available items including items marked as inactive");

                builder.OpenElement(31, "input");
                builder.AddAttribute(32, "class", "form-check-input");
                builder.AddAttribute(33, "type", "checkbox");
                builder.AddAttribute(34, "id", "checkIncludeInactive");
                builder.AddAttribute(35, "checked", BindConverter.FormatValue(IncludeInactiveMembers));
                // CreateBinder together with SetUpdatesAttributeName("checked") forms a two-way
                // binding. Each change goes through the IncludeInactiveMembers setter, which
                // triggers the refetch.
                builder.AddAttribute(36, "onchange", EventCallback.Factory.CreateBinder(this, value => IncludeInactiveMembers = value, IncludeInactiveMembers));
                builder.SetUpdatesAttributeName("checked");
                builder.CloseElement();

                builder.AddMarkupContent(37, "<label class=\"form-check-label text-nowrap\" for=\"checkIncludeInactive\">Include inactive</label>");
                builder.CloseElement();
            }

            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "input-group");

            builder.OpenElement(40, "input");
            builder.AddAttribute(41, "type", "text");
            builder.AddAttribute(42, "class", "form-control");
            builder.AddAttribute(43, "id", "searchInput");
            builder.AddAttribute(44, "name", "searchInput");
            builder.AddAttribute(45, "placeholder", "Search");
            builder.AddAttribute(46, "aria-label", "Search");
            builder.AddAttribute(47, "value", BindConverter.FormatValue(SearchInput));
            // Bound to oninput rather than onchange, so the filter runs on every keystroke instead
            // of when the field loses focus.
            builder.AddAttribute(48, "oninput", EventCallback.Factory.CreateBinder(this, value => SearchInput = value, SearchInput));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.CloseElement();

            builder.CloseElement();

            builder.AddMarkupContent(49, "<div class=\"availableItemsTitle mx-2\"><h5>Available</h5></div>");

            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "availableItems shadow mx-2");
            builder.OpenComponent<CheckboxSelectList.CheckboxSelectList<Member>>(52);
            builder.AddComponentParameter(53, "Items", membersToDisplay);
            builder.AddComponentParameter(54, "SelectedItems", selectedMembers);
            // The selected-items callback only needs to re-render, because both panes read the
            // shared selectedMembers instance.
            builder.AddComponentParameter(55, "SelectedItemsChanged", EventCallback.Factory.Create(this, CheckboxSelectList_OnSelectedItemsChanged));
            builder.AddComponentParameter(56, "ItemsLoading", loadingMembers);
            builder.AddAttribute(57, "ChildContent", (RenderFragment<Member>)RenderMember);
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent(58, "<div class=\"selectedItemsTitle mx-2\"><h5>Selected</h5></div>");

            builder.OpenElement(59, "div");
            builder.AddAttribute(60, "class", "selectedItems shadow mx-2");
            builder.OpenComponent<SelectList.SelectList<Member>>(61);
            builder.AddComponentParameter(62, "Items", selectedMembers);
            builder.AddComponentParameter(63, "ItemsChanged", EventCallback.Factory.Create(this, SelectList_OnItemsChanged));
            builder.AddAttribute(64, "ChildContent", (RenderFragment<Member>)RenderMember);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(65, "div");
            builder.AddAttribute(66, "class", "okCancel");

            builder.OpenElement(67, "button");
            builder.AddAttribute(68, "class", "btn btn-fc-primary");
            builder.AddAttribute(69, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OkButton_Click));
            builder.AddContent(70, "OK");
            builder.CloseElement();

            builder.OpenElement(71, "button");
            builder.AddAttribute(72, "class", "btn btn-secondary");
            builder.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButton_Click));
            builder.AddContent(74, "Cancel");
            builder.CloseElement();

            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// One item template is shared by both panes, so a member looks the same in the available
        /// list and the selected list.
        /// </summary>
        private RenderFragment RenderMember(Member member) => memberBuilder =>
        {
            memberBuilder.OpenComponent<MemberView>(0);
            memberBuilder.AddComponentParameter(1, "Member", member);
            memberBuilder.CloseComponent();
        };

        /// <summary>
        /// Loading starts after the first render so the modal and its loading state are visible and
        /// the error boundary reference is captured. The explicit StateHasChanged is needed because
        /// a render is not triggered automatically after OnAfterRenderAsync completes.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await LoadMembersGroupAndFilter();
                StateHasChanged();
            }
        }

        private async Task LoadMembersGroupAndFilter()
        {
            try
            {
                // Copied with ToList so that changes in the modal do not touch
                // CurrentSelectedMembers until OK assigns the working list.
                selectedMembers = ViewModel.CurrentSelectedMembers.ToList();

                // The wait cursor is disposed when the block exits, including when the fetch or
                // grouping throws.
                await using (await waitCursorService.CreateWebWaitCursor())
                {
                    // Inactive members are only excluded at fetch time, based on the flag's
                    // current value.
                    bool excludeInactive = !ViewModel.IncludeInactiveMembers;

                    // This is the initial fetch; its exclude flag is derived the same way as in
                    // the IncludeInactiveMembers setter.
                    allAvailableMembersUngrouped = MemberHelper.GetMembersFromDimensionForReport(ViewModel.Report, ViewModel.Dimension, excludeInactive, true, cancellationTokenSource.Token, ViewModel.MemberFilter);

                    GroupAndFilterFromSearchAvailableMembers();

                    loadingMembers = false;
                }
            }
            catch (Exception ex)
            {
                // Any failure in copying, fetching or grouping is shown by the error boundary
                // rather than thrown out of OnAfterRenderAsync.
                await customErrorBoundaryComponent.NotifyErrorAsync(ex);
            }
        }

        private void CheckboxSelectList_OnSelectedItemsChanged()
        {
            StateHasChanged();
        }

        /// <summary>
        /// Like the checkbox handler, this only re-renders so that both panes reflect the current
        /// contents of selectedMembers.
        /// </summary>
        private void SelectList_OnItemsChanged()
        {
            StateHasChanged();
        }

        private void OkButton_Click()
        {
            // The token is cancelled before closing, so a fetch that is still in progress gets the
            // request before the modal goes away.
            cancellationTokenSource.Cancel();

            // The working list itself is handed over, not a copy.
            ViewModel.SelectedMembers = selectedMembers;

            ModalResult result = Blazored.Modal.Services.ModalResult.Ok();
            ModalReferenceContainer.ModalReference.Close(result);
        }

        private void CancelButton_Click()
        {
            cancellationTokenSource.Cancel();

            // Null, not an empty list, tells the caller the dialog was cancelled; an empty list
            // from OK means all members were deselected.
            ViewModel.SelectedMembers = null;

            ModalResult result = Blazored.Modal.Services.ModalResult.Cancel();
            ModalReferenceContainer.ModalReference.Close(result);
        }

        private void GroupAndFilterFromSearchAvailableMembers()
        {
            // Each fetched member is wrapped in GroupedMemberInterim and passed with the dimension
            // and two true flags to GroupMembersByCodeCaption.Group.
            GroupMembersResult groupedMemberResult = GroupMembersByCodeCaption.Group(
                new GroupMembersRequest(
                    allAvailableMembersUngrouped.Select(x => new GroupedMemberInterim(x)),
                    ViewModel.Dimension,
                    true,
                    true
                )
            );
            // The Select is lazy, so this sequence is projected again from the grouping result
            // each time the search filter runs, until the next regrouping replaces it.
            allAvailableMembersGrouped = groupedMemberResult.GroupedMembers.Select(x => x.Member);

            FilterGroupedMembersFromSearchAndUpdateMembersToDisplay();
        }

        private void FilterGroupedMembersFromSearchAndUpdateMembersToDisplay()
        {
            // A member stays when MemberFilters.SearchFilter returns true for it with the current
            // search text. ToList fixes the result, so the displayed list changes only on the next
            // search or refetch.
            membersToDisplay = allAvailableMembersGrouped
                .Where((member) => MemberFilters.SearchFilter(member, ViewModel.SearchInput))
                .ToList();
        }

    }

}
