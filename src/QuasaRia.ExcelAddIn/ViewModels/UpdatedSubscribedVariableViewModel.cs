using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.UI.WPF.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.Excel.AddIn.ViewModels
{
    /// <summary>
    /// View model representing the updates to a variable shared via the Shared Services. Creating this
    /// view model allows users to set the value used by the Excel Add-In.
    /// </summary>
    public class UpdatedSubscribedVariableViewModel : QuasaRiaViewModel
    {
        /// <summary>
        /// Gets or sets a boolean indicating whether or not to update the value in the worksheet with what is in the library.
        /// </summary>
        public bool UpdateExcelWithLibrary
        {
            get
            {
                return updateExcelWithLibrary;
            }
            set
            {
                // The equality guard also ends the propagation. Linked view models set each other
                // back, and without the guard that would recurse forever.
                if (updateExcelWithLibrary != value)
                {
                    updateExcelWithLibrary = value;
                    RaisePropertyChanged(() => UpdateExcelWithLibrary);
                    // Both properties read the same backing field, so both must be announced or
                    // the inverse binding goes stale.
                    RaisePropertyChanged(() => KeepWorksheetValue);

                    // Pushes the choice to every linked view model, so filters on the same
                    // dimension always take the same side.
                    LinkedViewModels.ForEach(vm => vm.UpdateExcelWithLibrary = value);
                }
            }
        }

        /// <summary>
        /// Gets or sets a boolean indicating the inverse of <see cref="UpdateExcelWithLibrary"/>.
        /// </summary>
        public bool KeepWorksheetValue
        {
            get
            {
                return !updateExcelWithLibrary;
            }
            set
            {
                // Stores the inverse. For example, KeepWorksheetValue = true gives
                // updateExcelWithLibrary = false, and linked view models receive false.
                if (updateExcelWithLibrary != !value)
                {
                    updateExcelWithLibrary = !value;
                    RaisePropertyChanged(() => UpdateExcelWithLibrary);
                    RaisePropertyChanged(() => KeepWorksheetValue);

                    // Linked view models are set through UpdateExcelWithLibrary with the inverted
                    // value, and that setter cascades further in the same way.
                    LinkedViewModels.ForEach(vm => vm.UpdateExcelWithLibrary = !value);
                }
            }
        }

        /// <summary>
        /// Gets the ID of this view model to use as a key in a dictionary.
        /// </summary>
        public string Id => id.ToString();

        /// <summary>
        /// Gets the <see cref="ExcelReportViewModel"/> that contains the worksheet with the variable and the variable's
        /// <see cref="RelatedMemberDimension"/>.
        /// </summary>
        public ExcelReportViewModel Report { get; set; }

        /// <summary>
        /// Gets the Excel <see cref="RelatedMemberDimension"/> for this variable. Represents what is
        /// currently in Excel before the update is considered.
        /// </summary>
        public RelatedMemberDimension ExcelVariableDimension { get; set; }

        /// <summary>
        /// Gets the library <see cref="RelatedMemberDimension"/> of this variable. Represents what the user
        /// will get if this change is approved.
        /// </summary>
        public RelatedMemberDimension LibraryVariableDimension { get; set; }

        /// <summary>
        /// Gets a collection of view models that are "linked to" (filtering on the same dimension) as this view model.
        /// </summary>
        public List<UpdatedSubscribedVariableViewModel> LinkedViewModels { get; set; } = new List<UpdatedSubscribedVariableViewModel>();

        /// <summary>
        /// Gets the view model that this view model is linked to when there a) exist more than two view models filtering
        /// on the same dimension, and b) duplicates are bypassed, storing the reference to the first instance of the dimension when
        /// initializing the view models.
        /// </summary>
        public UpdatedSubscribedVariableViewModel PrimaryLinkedViewModel { get; set; }

        /// <summary>
        /// Gets the name of the worksheet of <see cref="Report"/>.
        /// </summary>
        public string WorksheetName => Report.Worksheet.Resource.Name;

        /// <summary>
        /// Gets the name of <see cref="ExcelVariableDimension"/> 's variable member.
        /// </summary>
        public string VariableName => ExcelVariableDimension.VariableMember.Name;

        /// <summary>
        /// Gets a string describing the value of <see cref="ExcelVariableDimension"/> 's variable member.
        /// </summary>
        public string WorksheetValue
        {
            get
            {
                // EffectiveMember is null when no value is resolved. In that case there is no
                // code value to show, and null is returned.
                var member = ExcelVariableDimension.VariableMember.EffectiveMember;

                if (member == null)
                {
                    return null;
                }

                return member.CodeValue.ToString();
            }
        }

        /// <summary>
        /// Gets a string describing the value of <see cref="LibraryVariableDimension"/> 's variable member.
        /// </summary>
        public string SharedValue
        {
            get
            {
                var member = LibraryVariableDimension.VariableMember.EffectiveMember;

                if (member == null)
                {
                    return null;
                }

                return member.CodeValue.ToString();
            }
        }

        /// <summary>
        /// Gets a boolean indicating whether this view model represents the primary linked view model, either a) when one exists,
        /// when there is no <see cref="PrimaryLinkedViewModel"/>, or b) as the primary linked view model if duplicates are not
        /// being bypassed.
        /// </summary>
        public bool IsPrimary => PrimaryLinkedViewModel == null;

        /// <summary>
        /// Gets a boolean indicating whether this view model is linked with another. This is true when a) there list of <see cref="LinkedViewModels"/>
        /// has at least one element, or b) we have a <see cref="PrimaryLinkedViewModel"/>.
        /// </summary>
        public bool IsLinked => PrimaryLinkedViewModel != null || LinkedViewModels.Any();

        /// <summary>
        /// Gets the tooltip to use when hovering over the "link symbol" icon in the linked column of the
        /// updated subscribed variable update panel.
        /// </summary>
        public string IsLinkedTooltip
        {
            get
            {
                if (LinkedViewModels.Any())
                {
                    // Primary view models list all their linked worksheets. Secondary ones,
                    // further down, name only their primary.
                    return "Filter is linked with:" + Environment.NewLine + string.Join(Environment.NewLine, LinkedViewModels.Select(vm => vm.WorksheetName ?? ""));
                }

                if (PrimaryLinkedViewModel != null)
                {
                    return "Filter is linked with:" + Environment.NewLine + PrimaryLinkedViewModel.WorksheetName;
                }

                return null;
            }
        }

        /// <summary>
        /// The backer to <see cref="Id"/>.
        /// </summary>
        private Guid id = Guid.NewGuid();

        /// <summary>
        /// Backer for <see cref="UpdateExcelWithLibrary"/> and <see cref="KeepWorksheetValue"/>.
        /// </summary>
        private bool updateExcelWithLibrary;
    }

    /// <summary>
    /// View model containing a collection of <see cref="UpdatedSubscribedVariableViewModel"/> instances
    /// and commands that work through them.
    /// </summary>
    public class UpdatedVariableActionsViewModel : QuasaRiaViewModel
    {
        /// <summary>
        /// Gets or sets a collection of updated variable view models to present.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<UpdatedSubscribedVariableViewModel> Updates { get; set; } = new System.Collections.ObjectModel.ObservableCollection<UpdatedSubscribedVariableViewModel>();

        /// <summary>
        /// Gets a command that sets all report variable values to take the value of the shared variable.
        /// </summary>
        public UI.WPF.Helpers.Commands.RelayCommand SetAllToLibraryCommand { get; private set; }

        /// <summary>
        /// Gets a command that sets all report variable values to keep the value from the worksheet.
        /// </summary>
        public UI.WPF.Helpers.Commands.RelayCommand SetAllToWorksheetCommand { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public UpdatedVariableActionsViewModel()
        {
            // This view is visible from clicks within other views, so the claim type is unsecured.
            var claimTypes = new Core.Security.ClaimTypes.ClaimTypes();
            SetAllToLibraryCommand = new UI.WPF.Helpers.Commands.RelayCommand("Set All to Take Shared", claimTypes.Unsecured, p => SetAllToLibrary());
            SetAllToWorksheetCommand = new UI.WPF.Helpers.Commands.RelayCommand("Set All to Keep Worksheet", claimTypes.Unsecured, p => SetAllToWorksheet());
        }

        /// <summary>
        /// Loops through each <see cref="UpdatedSubscribedVariableViewModel"/> in <see cref="Updates"/>
        /// and sets the value to <see cref="UpdatedSubscribedVariableViewModel.KeepWorksheetValue"/>.
        /// </summary>
        private void SetAllToWorksheet()
        {
            // Goes through KeepWorksheetValue, so each change also spreads to linked view models
            // and raises change notifications.
            Updates.ForEach(u => u.KeepWorksheetValue = true);
        }

        /// <summary>
        /// Loops through each <see cref="UpdatedSubscribedVariableViewModel"/> in <see cref="Updates"/>
        /// and sets the value to <see cref="UpdatedSubscribedVariableViewModel.UpdateExcelWithLibrary"/>.
        /// </summary>
        private void SetAllToLibrary()
        {
            // Setting KeepWorksheetValue to false means the library value is taken.
            Updates.ForEach(u => u.KeepWorksheetValue = false);
        }
    }
}
