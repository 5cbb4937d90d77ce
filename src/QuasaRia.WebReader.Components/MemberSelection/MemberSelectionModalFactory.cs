/*
 * Opens a modal dialog where the user picks members of a dimension, and turns how that dialog ends
 * into a SelectMembersFromModalResult. SelectMembersFromModal routes to one of three dialogs: the
 * date dialog when the dimension's source data type is DateTime, otherwise the single or the
 * multiple dialog according to the selection mode. Each private method builds a view model from
 * the settings and passes it to the modal as a parameter, along with an empty
 * ModalReferenceContainer. It then shows the modal, stores the returned reference in that
 * container and awaits the modal's result. The view model instance is shared with the modal
 * content, so after confirmation the factory reads the user's selection back from it.
 */
using Blazored.Modal;
using Blazored.Modal.Services;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.SharedClientServices.MemberSelection;
using QuasaRia.WebReader.Components.MemberSelection.DateMemberSelection;
using QuasaRia.WebReader.Components.MemberSelection.MultipleMemberSelection;
using QuasaRia.WebReader.Components.MemberSelection.SingleMemberSelection;

namespace QuasaRia.WebReader.Components.MemberSelection
{
    public class MemberSelectionModalFactory
    {
        private readonly IModalService modalService;

        public MemberSelectionModalFactory(IModalService modalService)
        {
            this.modalService = modalService;
        }

        public async Task<SelectMembersFromModalResult> SelectMembersFromModal(SelectMembersSettings selectMembersSettings)
        {
            // The data type is checked before the selection mode, so a DateTime dimension always
            // gets the date dialog, even when Single mode is requested.
            if (selectMembersSettings.Dimension.DataSourceDataType == typeof(DateTime))
            {
                return await this.SelectDateTimeMembersFromModal(selectMembersSettings);
            }

            // Single gets the single-member dialog, and every other selection mode falls through
            // to the multiple-member dialog.
            return selectMembersSettings.SelectionMode == Core.Olap.Selections.SelectionMode.Single
                ? await this.SelectSingleMemberFromModal(selectMembersSettings)
                : await this.SelectMultipleMembersFromModal(selectMembersSettings);
        }

        private async Task<SelectMembersFromModalResult> SelectMultipleMembersFromModal(SelectMembersSettings selectMembersSettings)
        {
            var options = GetDefaultModalOptions();

            var modalParameters = new ModalParameters();
            var viewModel = new MultipleMembersSelectionViewModel(selectMembersSettings);
            modalParameters.Add("ViewModel", viewModel);
            // Parameters must be supplied when the modal is shown, but the reference only exists
            // after Show returns. The container is passed up front and filled in afterwards, so
            // the content can later call ModalReference.Close on it.
            var modalReferenceContainer = new ModalReferenceContainer();
            modalParameters.Add("ModalReferenceContainer", modalReferenceContainer);
            var modalTitle = $"Make selections for {viewModel.Dimension.Caption ?? viewModel.Dimension.Name}";

            modalReferenceContainer.ModalReference =
                this.modalService.Show<MultipleMembersSelectionModalContent>(modalTitle, modalParameters, options);
            // Suspends until the content closes the modal with ModalResult.Ok or
            // ModalResult.Cancel.
            var resultModal = await modalReferenceContainer.ModalReference.Result;

            // A cancelled dialog discards whatever the view model holds and yields a result whose
            // SelectedMembers is null.
            if (!resultModal.Confirmed)
            {
                return SelectMembersFromModalResult.CancelledResult();
            }

            // Passes the view model's collection through as-is, so the dialog content must have
            // assigned SelectedMembers before confirming.
            return SelectMembersFromModalResult.ConfirmedResult(viewModel.SelectedMembers);
        }

        private async Task<SelectMembersFromModalResult> SelectSingleMemberFromModal(SelectMembersSettings selectMembersSettings)
        {
            var options = GetDefaultModalOptions();

            var modalParameters = new ModalParameters();
            var viewModel = new SingleMemberSelectionViewModel(selectMembersSettings);
            modalParameters.Add("ViewModel", viewModel);
            var modalReferenceContainer = new ModalReferenceContainer();
            modalParameters.Add("ModalReferenceContainer", modalReferenceContainer);
            var modalTitle = $"Select a Member for {viewModel.Dimension.Caption ?? viewModel.Dimension.Name}";

            modalReferenceContainer.ModalReference = this.modalService.Show<SingleMemberSelectionModalContent>(modalTitle, modalParameters, options);
            var resultModal = await modalReferenceContainer.ModalReference.Result;

            if (!resultModal.Confirmed)
            {
                return SelectMembersFromModalResult.CancelledResult();
            }

            // A confirmed dialog with no member chosen yields an empty list rather than null, so
            // callers can tell "confirmed nothing" apart from "cancelled".
            var resultConfirmed = new List<Member>();
            if (viewModel.SelectedMember != null)
            {
                resultConfirmed.Add(viewModel.SelectedMember);
            }

            return SelectMembersFromModalResult.ConfirmedResult(resultConfirmed);
        }

        private async Task<SelectMembersFromModalResult> SelectDateTimeMembersFromModal(SelectMembersSettings selectMembersSettings)
        {
            var options = GetDefaultModalOptions();

            var modalParameters = new ModalParameters();
            var viewModel = new DateMemberSelectionViewModel(selectMembersSettings);
            modalParameters.Add("ViewModel", viewModel);
            var modalReferenceContainer = new ModalReferenceContainer();
            modalParameters.Add("ModalReferenceContainer", modalReferenceContainer);
            var modalTitle = $"Choose dates for {viewModel.AttributeDimension.Caption ?? viewModel.AttributeDimension.Name}";

            modalReferenceContainer.ModalReference = this.modalService.Show<DateMemberSelectionModalContent>(modalTitle, modalParameters, options);
            var resultModal = await modalReferenceContainer.ModalReference.Result;

            if (!resultModal.Confirmed)
            {
                return SelectMembersFromModalResult.CancelledResult();
            }


            // Date members are computed from the view model's state only on confirmation, not kept
            // up to date while the dialog is open.
            return SelectMembersFromModalResult.ConfirmedResult(viewModel.CalculateSelectedDateMembers());
        }

        /// <summary>
        /// All three dialogs share these options, which turn on a custom layout and the
        /// slide-in-from-bottom animation.
        /// </summary>
        private static ModalOptions GetDefaultModalOptions()
        {
            return new ModalOptions()
            {
                UseCustomLayout = true,
                AnimationType = ModalAnimationType.SlideInBottomGrow,
            };
        }
    }
}
