/*
 * Lets the user edit an OLAP report's calculated dimensions in a WPF dialog. SetReport wraps a
 * Clone() of each calculated dimension from the report's calculation plugin in a view model, and
 * Save writes the edited set back with Report.UpdateCalculatedDimensions once the library change
 * tracker reports no errors. Changing the selection rebuilds the list of dimensions an expression
 * may reference, leaving out the selected calculation and unnamed ones. Add, delete, cut, paste
 * and library commands run through ExecuteSafely, which logs a failure and shows it in the message
 * panel instead of letting it escape. SetReport has to be called before anything that reads the
 * report or the tracker.
 */
using QuasaRia.Core;
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Library;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Library;
using QuasaRia.Core.Olap.Reports.Calculations;
using QuasaRia.Core.Olap.Reports.Calculations.Validation;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.Core.Security.ClaimTypes.ReportDesign.Calculations;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Validation;
using QuasaRia.UI.WPF.Dialogs;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.Helpers.Clipboard;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.Helpers.Library;
using QuasaRia.UI.WPF.ViewModels.Generic.Dimensions;
using QuasaRia.UI.WPF.ViewModels.Library;
using QuasaRia.UI.WPF.ViewModels.Messages;
using QuasaRia.UI.WPF.Views.Library;
using QuasaRia.UI.WPF.Views.Validation;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;

namespace QuasaRia.UI.WPF.ViewModels.Calculations
{
    public class CalculatedDimensionsViewModel : QuasaRiaViewModel
    {
        /// <summary>
        /// Copy, cut and paste all pass this one identifier, so the clipboard checks and reads use
        /// the same format that Copy and Cut write.
        /// </summary>
        private const string fcClipboardIdentifier = "FCCalcDimFormat";
        /// <summary>
        /// Assigned only in SetReport; refreshing, validating, adding and pasting all read it.
        /// </summary>
        private OlapReport report;
        private CalculatedDimensionViewModel selectedCalculatedDimension;
        /// <summary>
        /// Replaced on each SetReport call and set to track the CalculatedDimensions collection;
        /// Save and the library view both hand it their changes.
        /// </summary>
        private LibraryChangeTracker libraryChangeTracker;

        /// <summary>
        /// Raised at the end of every RefreshAvailableDimensions, including when an error dialog
        /// was shown part way through the rebuild.
        /// </summary>
        public event EventHandler<EventArgs> AvailableDimensionsChanged;
        /// <summary>
        /// Raised only after the new calculation has been added and selected, so handlers see it as
        /// SelectedCalculatedDimension.
        /// </summary>
        public event EventHandler<EventArgs> NewCalculationAdded;

        public CalculatedDimensionsViewModel()
        {
            var claimTypes = new CalculationClaimTypes();

            // Reordering and copy use the unsecured claim. Add, paste, delete and cut need
            // calculation rights.
            MoveUpCommand = new RelayCommand("Move Calculation Up", claimTypes.Unsecured, p => MoveUp(), p => CanMoveUp());
            MoveDownCommand = new RelayCommand("Move Calculation Down", claimTypes.Unsecured, p => MoveDown(), p => CanMoveDown());
            DeleteCommand = new RelayCommand("Delete Calculation", claimTypes.DeleteCalculation, p => DeleteCalculationSafely(p));
            DeleteCalcsCommand = new RelayCommand("Delete Calculations", claimTypes.DeleteCalculation, p => DeleteCalculationsSafely(p));
            AddCommand = new RelayCommand("Add Calculation", claimTypes.AddCalculation, p => AddNewCalculationSafely());

            CutCommand = new RelayCommand("Cut", claimTypes.DeleteCalculation, p => CutSafely(), p => CanCut());
            CopyCommand = new RelayCommand("Copy", claimTypes.Unsecured, p => CopySafely(), p => CanCopy());
            PasteCommand = new RelayCommand("Paste", claimTypes.AddCalculation, p => PasteSafely(), p => CanPaste());

            ViewLibraryCommand = new RelayCommand("View Library", claimTypes.Unsecured, p => ViewLibrarySafely());

            // Puts cut, copy and paste into the clipboard command bindings.
            ClipboardHelper.RegisterCommandBindings(this, CutCommand, CopyCommand, PasteCommand);

            // The function list comes only from the CalculationToken enum, so it is filled once
            // here and needs no report.
            PopulateFunctions();
        }

        public ObservableCollection<CalculatedDimensionViewModel> CalculatedDimensions { get; } = new ObservableCollection<CalculatedDimensionViewModel>();
        /// <summary>
        /// DeleteCalculation reads this collection to switch to multi-delete when more than one
        /// item is selected, while Cut and Copy use each item's IsSelected flag instead.
        /// </summary>
        public ObservableCollection<CalculatedDimensionViewModel> SelectedItems { get; } = new ObservableCollection<CalculatedDimensionViewModel>();
        public ObservableCollection<Generic.Dimensions.DimensionTreeView.DimensionViewModel> AvailableDimensions { get; set; } = new ObservableCollection<Generic.Dimensions.DimensionTreeView.DimensionViewModel>();

        public ObservableCollection<CalculationFunctionViewModel> Functions { get; set; } = new ObservableCollection<CalculationFunctionViewModel>();

        public CalculatedDimensionViewModel SelectedCalculatedDimension
        {
            get
            {
                return selectedCalculatedDimension;
            }
            set
            {
                if (selectedCalculatedDimension != value)
                {
                    // The calculation being left is validated before the switch, so its messages
                    // reflect the edits just made.
                    selectedCalculatedDimension?.Validate();
                    selectedCalculatedDimension = value;
                    if (selectedCalculatedDimension != null)
                    {
                        // The flag stays true only while the notifications and the
                        // available-dimension refresh below run, and is cleared afterwards on the
                        // same item.
                        selectedCalculatedDimension.SelectedCalcChangeUIUpdating = true;
                    }
                    RaisePropertyChanged(() => SelectedCalculatedDimension);
                    RaisePropertyChanged(() => HasSelectedCalculatedDimension);
                    RaisePropertyChanged(() => CalculatedDimensionEditorVisible);
                    // The refresh has to follow the switch because the available list leaves out
                    // the selected calculation; with named calculations A and B, selecting B lists
                    // A but not B.
                    RefreshAvailableDimensions();
                    if (selectedCalculatedDimension != null)
                    {
                        selectedCalculatedDimension.SelectedCalcChangeUIUpdating = false;
                    }
                }
            }
        }

        public bool HasSelectedCalculatedDimension
        {
            get
            {
                return SelectedCalculatedDimension != null;
            }
        }

        /// <summary>
        /// Hidden rather than Collapsed keeps the editor's layout space reserved while nothing is
        /// selected.
        /// </summary>
        public Visibility CalculatedDimensionEditorVisible
        {
            get
            {
                if (!HasSelectedCalculatedDimension)
                {
                    return Visibility.Hidden;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public OlapReport Report => report;

        public RelayCommand DeleteCalcsCommand { get; protected set; }
        public RelayCommand DeleteCommand { get; protected set; }
        public RelayCommand AddCommand { get; protected set; }

        public RelayCommand MoveUpCommand { get; private set; }
        public RelayCommand MoveDownCommand { get; private set; }

        public MessagePanelViewModel MessagePanelViewModel { get; } = new MessagePanelViewModel();

        public RelayCommand CutCommand { get; private set; }
        public RelayCommand CopyCommand { get; private set; }
        public RelayCommand PasteCommand { get; private set; }

        public RelayCommand ViewLibraryCommand { get; private set; }

        /// <summary>
        /// Order matters: calculations are rebuilt before the available dimensions, which read
        /// CalculatedDimensions, and the tracker is created last so it tracks the newly built view
        /// models.
        /// </summary>
        public void SetReport(OlapReport report)
        {
            this.report = report;
            RefreshCalculatedDimensions();
            RefreshAvailableDimensions();
            libraryChangeTracker = new LibraryChangeTracker(report);
            libraryChangeTracker.TrackChanges(CalculatedDimensions);
        }

        /// <summary>
        /// Compares each view model's CalculatedDimension with == and selects the first match, or
        /// clears the selection when none matches.
        /// </summary>
        public void SelectCalculatedDimension(CalculatedDimension calcDimToEdit)
        {
            SelectedCalculatedDimension = CalculatedDimensions.FirstOrDefault(cd => cd.CalculatedDimension == calcDimToEdit);
        }

        /// <summary>
        /// Library changes are handled first; if they return any errors, their texts are joined by
        /// newlines into a warning, the report is left unchanged and false is returned.
        /// </summary>
        public bool Save()
        {
            bool operation_success = true;

            var lib_exceptions = libraryChangeTracker.HandleChanges(CalculatedDimensions, MessagePanelViewModel, LibraryObjectProvider.CalculatedDimension);
            if (lib_exceptions.Any())
            {
                string error = lib_exceptions.Select(ex => ex.Error).JoinNonNullOrWhitespace(Environment.NewLine);
                MessagePanelViewModel.SetWarning(error);
                operation_success = false;
            }
            else
            {
                var calculatedDimensions = CalculatedDimensions.Select(c => c.CalculatedDimension);
                Report.UpdateCalculatedDimensions(calculatedDimensions, true);
            }

            return operation_success;
        }

        /// <summary>
        /// The validator is given the whole set so each calculation is checked against the others,
        /// and ToList runs inside the using block so the wait cursor covers the actual validation
        /// rather than a deferred query.
        /// </summary>
        public IEnumerable<ValidationMessage> Validate()
        {
            List<ValidationMessage> messages;
            using (new QuasaRiaWaitCursor())
            {
                var clcDims = CalculatedDimensions.Select(c => c.CalculatedDimension);
                var validator = new CalculatedDimensionValidator(report, clcDims);
                messages = clcDims.SelectMany(c => validator.Validate(c, true)).ToList();
            }
            return messages;
        }

        /// <summary>
        /// Messages about anything other than a CalculatedDimension are ignored; otherwise the
        /// matching view model is selected, or the selection is cleared if none matches.
        /// </summary>
        public void ValidationSelection(ValidationMessage vm)
        {
            INameable validatedObject = vm.ValidatedObject;
            if (validatedObject is CalculatedDimension calc)
            {
                SelectedCalculatedDimension =
                    CalculatedDimensions.FirstOrDefault(c => c.CalculatedDimension == vm.ValidatedObject) ??
                    CalculatedDimensions.FirstOrDefault(c => c.CalculatedDimension == calc);
            }
        }

        /// <summary>
        /// Both expression helpers require a selected calculation, since they call straight into
        /// SelectedCalculatedDimension.
        /// </summary>
        public void AddDimensionToExpression(Dimension dimension)
        {
            SelectedCalculatedDimension.AddDimensionToExpression(dimension);
        }

        public void AddFunctionToExpression(CalculationFunctionViewModel function)
        {
            SelectedCalculatedDimension.AddFunctionToExpression(function);
        }

        /// <summary>
        /// Only enum values with a DisplayAttribute whose Prompt is set become functions; Name,
        /// ShortName, Prompt, Description and GroupName map to Name, Code, Syntax, Description and
        /// GroupName, and the list is sorted by group and then by name.
        /// </summary>
        private void PopulateFunctions()
        {
            var calcTokens = new List<CalculationFunctionViewModel>();
            foreach (CalculationToken calcToken in Enum.GetValues(typeof(CalculationToken)))
            {
                var displayAttribute = calcToken.GetAttribute<DisplayAttribute>();
                if (displayAttribute != null && displayAttribute.Prompt != null)
                {
                    CalculationFunctionViewModel cfu = new CalculationFunctionViewModel
                    {
                        Name = displayAttribute.Name,
                        Code = displayAttribute.ShortName,
                        Syntax = displayAttribute.Prompt,
                        Description = displayAttribute.Description,
                        GroupName = displayAttribute.GroupName
                    };
                    calcTokens.Add(cfu);
                }
            }

            Functions.AddRange(calcTokens.OrderBy(f => f.GroupName).ThenBy(f => f.Name));
        }

        /// <summary>
        /// If the report has no calculation plugin, the list stays empty. Each view model gets
        /// AllCalculatedDimensions as a delegate, so it reads the current set whenever it calls it.
        /// </summary>
        private void RefreshCalculatedDimensions()
        {
            CalculatedDimensions.Clear();
            CalculationPlugin calcPlugIn = report.PluginManager.GetIfExists<CalculationPlugin>();
            if (calcPlugIn != null)
            {
                foreach (CalculatedDimension calcdim in calcPlugIn.CalculatedDimensions)
                {
                    CalculatedDimensionViewModel calcDimVm = new CalculatedDimensionViewModel(report, (CalculatedDimension)calcdim.Clone(), AllCalculatedDimensions);
                    CalculatedDimensions.Add(calcDimVm);
                }
            }
        }

        /// <summary>
        /// Report dimensions lose every calculated and variable dimension, then the dialog's own
        /// named calculations other than the selected one are added back through Union, which drops
        /// duplicates. For example, with named A and B, an unnamed C and B selected, only A is
        /// added.
        /// </summary>
        private void RefreshAvailableDimensions()
        {
            AvailableDimensions.Clear();
            try
            {
                IEnumerable<Dimension> dimensionSet = report.AvailableDimensions()
                    .Where(d => !(d is CalculatedDimension) && !(d is VariableDimension)); // filter out existing calculated dims and variable dims

                IEnumerable<CalculatedDimension> calcs = CalculatedDimensions
                    .Where(cd => !string.IsNullOrWhiteSpace(cd.Name) && cd != SelectedCalculatedDimension)
                    .Select(cd => cd.CalculatedDimension);

                foreach (Dimension dimension in dimensionSet.Union(calcs))
                {
                    var dimensionVm = Generic.Dimensions.DimensionTreeView.DimensionViewModel.Create(dimension);
                    AvailableDimensions.Add(dimensionVm);
                }
            }
            catch (SchemaInterceptorException ex)
            {
                string msg = "An error occurred while retrieving the dimensions for cube: " + NameUtils.RemoveSquareBrackets(report.CubeUniqueName) + ".";
                IocContainer.Instance.Get<ILogger<CalculatedDimensionsViewModel>>().LogError(ex, msg);
                IocContainer.Instance.Get<UIFactory>().ShowErrorDialog(ex, msg);
            }
            AvailableDimensionsChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Calculations without a unique name are left out, and ToList returns a snapshot rather
        /// than a live query.
        /// </summary>
        private IEnumerable<CalculatedDimension> AllCalculatedDimensions()
        {
            return CalculatedDimensions.Select(c => c.CalculatedDimension).Where(d => !string.IsNullOrEmpty(d.UniqueName)).ToList();
        }

        private void AddNewCalculationSafely()
        {
            ExecuteSafely(() => AddNewCalculation());
        }

        /// <summary>
        /// A new calculation starts empty; selecting it runs the setter's validation of the
        /// previous item and the available-dimension refresh before NewCalculationAdded is raised.
        /// </summary>
        private void AddNewCalculation()
        {
            var calculation = new CalculatedDimension();
            var calculatedDimensionViewModel = new CalculatedDimensionViewModel(report, calculation, AllCalculatedDimensions);
            CalculatedDimensions.Add(calculatedDimensionViewModel);

            SelectedCalculatedDimension = calculatedDimensionViewModel;
            NewCalculationAdded?.Invoke(this, new EventArgs());
        }

        private void DeleteCalculationSafely(object parameter)
        {
            ExecuteSafely(() => DeleteCalculation(parameter));
        }

        private void DeleteCalculationsSafely(object parameter)
        {
            ExecuteSafely(() => DeleteCalculations(parameter));
        }

        /// <summary>
        /// Anything other than a non-empty ObservableCollection of calculation view models is
        /// ignored. One confirmation covers the whole batch, and deletion walks a ToList copy so
        /// the passed collection is not enumerated while items are removed.
        /// </summary>
        private void DeleteCalculations(object parameter)
        {
            ObservableCollection<CalculatedDimensionViewModel> calcsToDelete = parameter as ObservableCollection<CalculatedDimensionViewModel>;
            if (calcsToDelete != null && calcsToDelete.Any())
            {
                if (IocContainer.Instance.Get<UIFactory>().ShowMessageBox("Are you sure you want to delete the selected calculations? This cannot be undone.", "Confirm Delete", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                {
                    calcsToDelete.ToList().ForEach(c => DeleteCalc(c));
                }
            }
        }

        /// <summary>
        /// With more than one item in SelectedItems the parameter is ignored and the whole
        /// selection goes through the batch confirmation; an unnamed calculation is called "the
        /// selected calculation" in the prompt.
        /// </summary>
        private void DeleteCalculation(object parameter)
        {
            if (SelectedItems.Count > 1)
            {
                DeleteCalculations(SelectedItems);
                return;
            }
            CalculatedDimensionViewModel calcToDelete = (CalculatedDimensionViewModel)parameter;
            var name = string.IsNullOrEmpty(calcToDelete.Name) ? "the selected calculation" : calcToDelete.Name;
            if (IocContainer.Instance.Get<UIFactory>().ShowMessageBox("Are you sure you want to delete " + name + "? This cannot be undone.", "Confirm Delete", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
            {
                DeleteCalc(calcToDelete);
            }
        }

        /// <summary>
        /// After removal the item just above is selected. Deleting index 2 selects index 1, while
        /// deleting index 0, or an item not in the list (IndexOf -1), selects the new first item,
        /// or null when the list is empty.
        /// </summary>
        private void DeleteCalc(CalculatedDimensionViewModel calc)
        {
            int indexOfCalc = CalculatedDimensions.IndexOf(calc);
            CalculatedDimensions.Remove(calc);
            SelectedCalculatedDimension = indexOfCalc > 0 ? CalculatedDimensions[indexOfCalc - 1] : CalculatedDimensions.FirstOrDefault();
        }

        private void ViewLibrarySafely()
        {
            ExecuteSafely(() => ViewLibrary());
        }
        /// <summary>
        /// The library view gets the collection, the tracker and delegates to list, create and
        /// select view models, so it can change this dialog's state directly.
        /// </summary>
        private void ViewLibrary()
        {
            var libraryProvider = LibraryObjectProvider.CalculatedDimension;

            LibraryView.ViewLibraryForSubsystem(new LibraryView.SubsystemLibraryArgs<CalculatedDimension, CalculatedDimensionViewModel>
            {
                Collection = CalculatedDimensions,
                LibraryObjectProvider = libraryProvider,
                Report = report,
                LibraryChangeTracker = libraryChangeTracker,
                GetAvailableObjectsFunc = AvailableLibraryObjects,
                CreateViewModelFunc = lo => new CalculatedDimensionViewModel(report, (CalculatedDimension)lo, AllCalculatedDimensions),
                SelectedObjectFunc = () => SelectedCalculatedDimension,
                SetSelectedObjectAction = vm => SelectedCalculatedDimension = vm,
            });
        }

        /// <summary>
        /// Only calculations with a non-blank name are offered, and each is marked subscribed
        /// according to IsSubscribedFromLibrary.
        /// </summary>
        private IEnumerable<AvailableLibraryObjectViewModel> AvailableLibraryObjects()
        {
            List<AvailableLibraryObjectViewModel> availableObjects = new List<AvailableLibraryObjectViewModel>();
            foreach (CalculatedDimensionViewModel calc in CalculatedDimensions.Where(e => !string.IsNullOrWhiteSpace(e.Name)))
            {
                var available = new AvailableLibraryObjectViewModel(
                        new AvailableLibraryObject(calc.LibraryObject, LibraryObjectProvider.CalculatedDimension),
                        calc.IsSubscribedFromLibrary)
                { IsSubscribed = calc.IsSubscribedFromLibrary };
                availableObjects.Add(available);
            }
            return availableObjects;
        }

        /// <summary>
        /// All four move helpers act on the selected calculation alone, wrapped in a one-element
        /// array for the collection extensions.
        /// </summary>
        private bool CanMoveDown()
        {
            return CalculatedDimensions.CanMoveDown(new[] { SelectedCalculatedDimension });
        }
        private void MoveDown()
        {
            CalculatedDimensions.MoveDown(new[] { SelectedCalculatedDimension });
        }

        private bool CanMoveUp()
        {
            return CalculatedDimensions.CanMoveUp(new[] { SelectedCalculatedDimension });
        }
        private void MoveUp()
        {
            CalculatedDimensions.MoveUp(new[] { SelectedCalculatedDimension });
        }

        /// <summary>
        /// Every exception is caught, logged and shown in the message panel, so none of the wrapped
        /// commands throws back into WPF.
        /// </summary>
        private void ExecuteSafely(Action action)
        {
            try
            {
                action.Invoke();
            }
            catch (Exception ex)
            {
                IocContainer.Instance.Get<ILogger<CalculatedDimensionsViewModel>>().LogError(ex, "An unexpected error occurred while in the calculation dialog.");
                MessagePanelViewModel.SetError(new List<Exception>() { ex });
            }
        }

        private bool CanCut()
        {
            return SelectedCalculatedDimension != null;
        }
        private void CutSafely()
        {
            ExecuteSafely(() => Cut());
        }
        /// <summary>
        /// CanCut checks only for a selection, but the items cut are those with IsSelected set. The
        /// lazy query is copied to the clipboard first and then materialised with ToList before
        /// deletion, so it is not enumerated while items are removed from CalculatedDimensions.
        /// </summary>
        private void Cut()
        {
            if (CanCut())
            {
                var selectedCalcs = CalculatedDimensions.Where(c => c.IsSelected);
                ClipboardHelper.CopyToClipboard(selectedCalcs.Select(c => c.CalculatedDimension), fcClipboardIdentifier);

                // Delete
                foreach (CalculatedDimensionViewModel calcVm in selectedCalcs.ToList())
                {
                    DeleteCalc(calcVm);
                }
            }
        }

        private bool CanCopy()
        {
            return SelectedCalculatedDimension != null;
        }
        private void CopySafely()
        {
            ExecuteSafely(() => Copy());
        }
        /// <summary>
        /// Copies every item whose IsSelected flag is set, which can be a different set from
        /// SelectedCalculatedDimension.
        /// </summary>
        private void Copy()
        {
            if (CanCopy())
            {
                ClipboardHelper.CopyToClipboard(CalculatedDimensions.Where(c => c.IsSelected).Select(c => c.CalculatedDimension), fcClipboardIdentifier);
            }
        }

        private bool CanPaste()
        {
            return ClipboardHelper.CanPaste(fcClipboardIdentifier);
        }
        private void PasteSafely()
        {
            ExecuteSafely(() => Paste());
        }
        /// <summary>
        /// Clearing the selection first makes the first pasted calculation that is accepted become
        /// the selected one.
        /// </summary>
        private void Paste()
        {
            if (CanPaste())
            {
                var clipboardCalcs = ClipboardHelper.GetFromClipboard<CalculatedDimension>(fcClipboardIdentifier);
                SelectedCalculatedDimension = null;
                List<ValidationMessage> messages = new List<ValidationMessage>();
                foreach (CalculatedDimension calcDim in clipboardCalcs)
                {
                    // existingNames is re-read on each pass, so it includes calculations pasted
                    // earlier in this loop and two pasted copies of one name get different
                    // numbers; a calculation with a null name keeps its unique name.
                    var calcDimName = calcDim.Name;
                    if (calcDimName != null)
                    {
                        var existingNames = CalculatedDimensions.Select(c => c.Name);
                        var newName = calcDimName.GenerateAutoNumberedName(existingNames, int.MaxValue);
                        calcDim.UniqueName = NameUtils.ToUniqueName(newName);
                    }

                    // Each pasted calculation is reset against the current report and security
                    // info. Any validation messages mean it is not added; those messages are
                    // collected and shown together in one modal view after the loop.
                    var globalSecurityInfo = IocContainer.Instance.Get<ISecurityInfo>();
                    var args = new OlapResetNonPersistablesEventArgs(report, globalSecurityInfo);
                    calcDim.ResetNonPersistables(args);

                    if (!args.ValidationMessages.Any())
                    {
                        var vm = new CalculatedDimensionViewModel(report, calcDim, AllCalculatedDimensions);
                        CalculatedDimensions.Add(vm);
                        if (SelectedCalculatedDimension == null)
                        {
                            SelectedCalculatedDimension = vm;
                        }
                    }
                    else
                    {
                        messages.AddRange(args.ValidationMessages);
                    }
                }

                if (messages.Any())
                {
                    var validationMessagesView = new ValidationMessagesView(messages);
                    IocContainer.Instance.Get<UIFactory>().ShowModalView(validationMessagesView, "Validation Errors");
                }
            }
        }
    }
}
