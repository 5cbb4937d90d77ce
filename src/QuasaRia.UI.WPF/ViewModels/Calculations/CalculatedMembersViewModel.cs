/*
 * Manages the editable list of calculated members for an OLAP report at design time. SetReport
 * clones each member held by the report's CalculationPlugin into a CalculationViewModel in
 * Expressions, keeps the plugin's subsystem members apart, and starts a LibraryChangeTracker over
 * that list. The add, delete, cut, copy, paste, find-replace and library commands change
 * Expressions and the selection, each run through ExecuteSafely so an exception becomes a logged
 * error in the message panel. Validate checks the designed members against designed plus subsystem
 * ones, and Save writes them back to the plugin only when the tracker reports no failures.
 * SetReport must run before Save, Validate, ViewLibrary or AllCalculations, since they use the
 * state it sets.
 */
using QuasaRia.Core;
using QuasaRia.Core.Data;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Helpers;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Library;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Library;
using QuasaRia.Core.Olap.Reports.Calculations.Validation;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Security.ClaimTypes.ReportDesign.Calculations;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Settings;
using QuasaRia.Core.Validation;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.Helpers.Clipboard;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.Helpers.FindReplace;
using QuasaRia.UI.WPF.Helpers.Library;
using QuasaRia.UI.WPF.ViewModels.FindReplace;
using QuasaRia.UI.WPF.ViewModels.Library;
using QuasaRia.UI.WPF.ViewModels.Messages;
using QuasaRia.UI.WPF.Views.FindReplace;
using QuasaRia.UI.WPF.Views.Library;
using QuasaRia.UI.WPF.Views.Validation;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using UserControlForm = System.Windows.Controls.UserControl;

namespace QuasaRia.UI.WPF.ViewModels.Calculations
{
    /// <summary>
    /// View model behind the calculated-member screen; it extends CalculationsBaseViewModel, which
    /// supplies Expressions, the selection, the report and the shared delegates.
    /// </summary>
    public class CalculatedMembersViewModel : CalculationsBaseViewModel
    {
        /// <summary>
        /// Clipboard format shared by Cut, Copy, CanPaste and Paste, so only data stored under this
        /// identifier is offered for pasting.
        /// </summary>
        private const string fcClipboardIdentifier = "FCCalcFormat";
        /// <summary>
        /// Created in SetReport after Expressions is filled; Save and ViewLibrary hand it the
        /// current list so library subscriptions and edits are handled.
        /// </summary>
        private LibraryChangeTracker libraryChangeTracker;

        /// <summary>
        /// Occurs anytime a new calculation is added.
        /// </summary>
        public event EventHandler<EventArgs> NewCalculationAdded;

        /// <summary>
        /// Members owned by the plugin's subsystem; they are not edited here but are unioned in for
        /// validation and AllCalculations. SetReport sets it to an empty list when the report has
        /// no CalculationPlugin.
        /// </summary>
        public IEnumerable<CalculatedMember> SubsystemCalculatedMembers { get; set; }

        public override CalculationBuilderViewModel SelectedExpression
        {
            get
            {
                return selectedExpression;
            }
            set
            {
                // Reassigning the same view model does nothing, so no commit, notification or
                // member-list refresh happens.
                if (selectedExpression != value)
                {
                    if (selectedExpression != null)
                    {
                        // Commits the outgoing expression's pending edits before the switch, so
                        // they are not lost when the editor shows another calc.
                        selectedExpression?.CommitChanges();
                    }

                    selectedExpression = value;

                    if (selectedExpression != null)
                    {
                        // The flag is raised only while the two change notifications fire and is
                        // lowered right after, so the builder can tell updates caused by a
                        // selection change from ordinary edits.
                        selectedExpression.SelectedCalcChangeUIUpdating = true;
                    }

                    RaisePropertyChanged(() => SelectedExpression);
                    RaisePropertyChanged(() => HasSelectedExpression);

                    if (selectedExpression != null)
                    {
                        selectedExpression.SelectedCalcChangeUIUpdating = false;
                    }

                    // The dimension and member list is shown only while some calc is selected.
                    dimensionAndMemberListViewModel.Visible = selectedExpression != null;

                    // The member list is rebuilt when the selected dimension is the new calc's
                    // dimension or the calc has no dimension; this matters because
                    // GetMemberListExclusions reads the current selection, so the new calc must
                    // drop out of the list and the previous one come back.
                    if (dimensionAndMemberListViewModel.SelectedDimension != null
                        && selectedExpression != null
                        && (dimensionAndMemberListViewModel.SelectedDimension.Dimension == selectedExpression.CalculatedMember?.Dimension
                            || selectedExpression.CalculatedMember?.Dimension == null))
                    {
                        this.dimensionAndMemberListViewModel.RefreshMemberList();
                    }
                }
            }
        }

        public RelayCommand CutCommand { get; private set; }

        public RelayCommand CopyCommand { get; private set; }

        public RelayCommand PasteCommand { get; private set; }

        public RelayCommand ViewLibraryCommand { get; private set; }

        public bool AdvancedFeaturesEnabled { get; private set; }

        public MessagePanelViewModel MessagePanelViewModel { get; } = new MessagePanelViewModel();

        #region Initialization

        public CalculatedMembersViewModel()
        {
            // Each command is bound to a claim; Cut needs the delete claim because it removes
            // calcs, while Copy and View Library are unsecured.
            var calcsClaims = new CalculationClaimTypes();

            DeleteCommand = new RelayCommand("Delete Calculation", calcsClaims.DeleteCalculation, p => DeleteCalculation(p), null);
            DeleteCalcsCommand = new RelayCommand("Delete Calculations", calcsClaims.DeleteCalculation, p => DeleteCalculations(p), null);
            AddCommand = new RelayCommand("Add Calculation", calcsClaims.AddCalculation, p => AddNewCalculation(), null);

            CutCommand = new RelayCommand("Cut", calcsClaims.DeleteCalculation, p => Cut(), p => CanCut());
            CopyCommand = new RelayCommand("Copy", calcsClaims.Unsecured, p => Copy(), p => CanCopy());
            PasteCommand = new RelayCommand("Paste", calcsClaims.AddCalculation, p => Paste(), p => CanPaste());

            ViewLibraryCommand = new RelayCommand("View Library", calcsClaims.Unsecured, p => ViewLibrary(), null);

            // Routes the standard cut, copy and paste bindings of this view model to the three
            // commands.
            ClipboardHelper.RegisterCommandBindings(this, CutCommand, CopyCommand, PasteCommand);

            // Read once at construction from app settings, defaulting to false; every
            // CalculationViewModel created later receives this same value.
            AdvancedFeaturesEnabled = IocContainer.Instance.Get<IAppSettings>().Get("AdvancedFeaturesEnabled", false);

            // Stored as delegates so each CalculationViewModel queries the live list and the
            // current selection when it needs them, not a snapshot from creation time.
            allCalculationsFunc = () => AllCalculations();
            exclusionsFunc = () => GetMemberListExclusions();
        }

        #endregion

        #region Methods

        public override void SetReport(OlapReport report)
        {
            // Lets the base class take the report first; the code below uses the report field.
            base.SetReport(report);

            var plugin = report.PluginManager.GetIfExists<CalculationPlugin>();

            // Starts empty so the Union calls in AllCalculations and Validate work when the report
            // has no plugin.
            SubsystemCalculatedMembers = new List<CalculatedMember>();

            if (plugin != null)
            {
                foreach (CalculatedMember calculatedMember in plugin.CalculatedMembers)
                {
                    // Each member is cloned, so edits made in the designer leave the plugin's own
                    // members untouched until Save hands the edited ones back.
                    CalculationViewModel cvm = new CalculationViewModel(report,
                                                                (CalculatedMember)calculatedMember.Clone(),
                                                                this,
                                                                subtotalsViewModel,
                                                                AdvancedFeaturesEnabled,
                                                                allCalculationsFunc,
                                                                exclusionsFunc);
                    Expressions.Add(cvm);
                }

                this.SubsystemCalculatedMembers = plugin.SubsystemCalculatedMembers;
            }

            // A new tracker is created on each call and only after Expressions holds the loaded
            // calcs, so it starts from the set as loaded.
            libraryChangeTracker = new LibraryChangeTracker(report);
            libraryChangeTracker.TrackChanges(this.Expressions);
        }

        public bool Save()
        {
            bool saveWithNoErrors = true;

            (this.selectedExpression as CalculatedMemberViewModel)?.UpdateUniqueName();

            // The selected calc's unique name is refreshed first, so the tracker sees its current
            // name when it processes library changes.
            var saveFailures = libraryChangeTracker.HandleChanges(this.Expressions, this.MessagePanelViewModel, LibraryObjectProvider.CalculatedMember);

            if (saveFailures.Any())
            {
                // Joins the failure errors one per line, skipping null or blank ones, into a
                // single warning in the message panel.
                string errorMessage = saveFailures.Select(ex => ex.Error).JoinNonNullOrWhitespace(Environment.NewLine);

                this.MessagePanelViewModel.SetWarning(errorMessage);

                // When any failure exists, nothing is written to the plugin and the method returns
                // false.
                saveWithNoErrors = false;
            }
            else
            {

                // The plugin is looked up only on the success path.
                CalculationPlugin calculationPlugin = report.PluginManager.Get<CalculationPlugin>();

                // Passes the plugin the calculated member of every expression, in list order.
                var updatedCalcs = Expressions.Select(c => c.CalculatedMember);
                calculationPlugin.SetCalculatedMembers(updatedCalcs);
            }

            return saveWithNoErrors;
        }

        public IEnumerable<ValidationMessage> Validate()
        {
            List<ValidationMessage> validationResults = new List<ValidationMessage>();

            // The wait cursor is shown for the whole validation pass.
            using (new QuasaRiaWaitCursor())
            {
                // Commits the selected calc's pending edits so validation sees them.
                this.selectedExpression?.CommitChanges();

                var componentsUnderDesign = this.Expressions.Select(c => c.CalculatedMember);

                // The validator is given designed plus subsystem members so references to
                // subsystem calcs can be resolved, but only the designed members are validated in
                // the loop.
                var validator = new CalculatedMemberValidator(report, componentsUnderDesign.Union(SubsystemCalculatedMembers), null);

                foreach (var component in componentsUnderDesign)
                {
                    validationResults.AddRange(validator.Validate(component, true));
                }
            }

            // Returns the collected messages; an empty result means no member produced one.
            return validationResults.AsEnumerable();
        }

        /// <summary>
        /// Select the calculation if a validation message is selected.
        /// </summary>
        /// <param name="vm">validation message selected</param>
        public void ValidationSelection(ValidationMessage vm)
        {
            // Only messages whose validated object is a CalculatedMember change the selection;
            // other messages are ignored.
            var element = vm.ValidatedObject;

            //component selected
            if (element is CalculatedMember calc)
            {
                // Selects the expression whose member is the validated object; if none matches,
                // the selection becomes null, which also hides the member list.
                SelectedExpression = this.Expressions.FirstOrDefault(c => c.CalculatedMember == vm.ValidatedObject)
                                                     ?? this.Expressions.FirstOrDefault(c => c.CalculatedMember == calc);
            }
        }

        /// <summary>
        /// Returns all calcs that are under design.
        /// </summary>
        public IEnumerable<CalculatedMember> MembersUnderDesign()
        {
            // Yields the live member of each expression, so edits made after the call are still
            // seen when enumerated.
            return Expressions.Select(c => c.CalculatedMember);
        }

        /// <summary>
        /// Returns all calcs that are under design and the subsystem ones.
        /// </summary>
        public IEnumerable<CalculatedMember> AllCalculations()
        {
            // Subsystem members come first and Union drops duplicates; this needs SetReport to
            // have set SubsystemCalculatedMembers.
            return SubsystemCalculatedMembers.Union(MembersUnderDesign());
        }

        /// <summary>
        /// Get the exclusions for the member list
        /// </summary>
        public IEnumerable<Member> GetMemberListExclusions()
        {
            // Holds at most one entry, the selected calc, keeping the calc being edited out of its
            // own member list.
            var exclusions = new List<Member>();

            if (this.SelectedExpression != null)
            {
                exclusions.Add(this.SelectedExpression.CalculatedMember);
            }

            return exclusions;
        }

        #region Commands
        /// <summary>
        /// Add a new calculation.
        /// </summary>
        private void AddNewCalculation()
        {
            ExecuteSafely(() =>
            {
                // The new member is blank; naming and dimension are left to the editor.
                CalculatedMember member = new CalculatedMember();

                var vm = new CalculationViewModel(report,
                                                  member,
                                                  this,
                                                  subtotalsViewModel,
                                                  AdvancedFeaturesEnabled,
                                                  allCalculationsFunc,
                                                  exclusionsFunc);

                // Appended at the end and selected, which commits the previously selected calc
                // through the setter.
                Expressions.Add(vm);
                SelectedExpression = vm;

                //inform app so the calc list context menu can disable the Paste Here calcs menu item
                NewCalculationAdded?.Invoke(this, new EventArgs());
            });
        }

        /// <summary>
        /// Delete the calculation.
        /// </summary>
        /// <param name="parameter">calc object</param>
        private void DeleteCalculation(object parameter)
        {
            ExecuteSafely(() =>
            {
                // With several calcs selected, the bulk path runs with its own confirmation and
                // the parameter is ignored.
                if (SelectedItems.Count > 1)
                {
                    DeleteCalculations(SelectedItems);
                    return;
                }

                // A parameter of another type throws here, and ExecuteSafely turns that into an
                // error message.
                CalculationViewModel calc = (CalculationViewModel)parameter;

                //display a confirmation dialog
                if (IocContainer.Instance.Get<UIFactory>().ShowMessageBox("Are you sure you want to delete " + calc.Name + "?  This cannot be undone.",
                                                          "Confirm Delete",
                                                          MessageBoxButton.OKCancel,
                                                          MessageBoxImage.Question) == MessageBoxResult.OK)
                    DeleteCalc(calc);
            });
        }

        /// <summary>
        /// Delete the selected calculations.
        /// </summary>
        /// <param name="parameter">selected items collection</param>
        private void DeleteCalculations(object parameter)
        {
            ExecuteSafely(() =>
            {
                // Only an ObservableCollection of CalculationBuilderViewModel is accepted; any
                // other parameter, or an empty one, deletes nothing.
                ObservableCollection<CalculationBuilderViewModel> selectedItemsCollection = parameter as ObservableCollection<CalculationBuilderViewModel>;
                if (selectedItemsCollection != null && selectedItemsCollection.Any())
                {
                    if (IocContainer.Instance.Get<UIFactory>().ShowMessageBox("Are you sure you want to delete the selected calculations? This cannot be undone.", "Confirm Delete", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                        //loop through each calc and delete it from the calcs collection
                        selectedItemsCollection.ToList().ForEach((calc) =>
                        {
                            DeleteCalc(calc);
                        });
                }
            });
        }

        /// <summary>
        /// Delete the specified calc from the calcs list.
        /// </summary>
        /// <param name="calc">calc object to delete</param>
        private void DeleteCalc(CalculationBuilderViewModel calc)
        {
            // Selection moves to the item before the deleted one. Example: deleting C from A, B,
            // C, D gives index 2, then 1, so B is selected; deleting A gives -1, so the first
            // remaining item, or null when the list is empty.
            int index = Expressions.IndexOf(calc);

            Expressions.Remove(calc);

            index--;
            if (index >= 0)
                SelectedExpression = Expressions[index];
            else
                SelectedExpression = Expressions.FirstOrDefault();
        }

        /// <summary>
        /// Open up the Find and Replace window.
        /// </summary>
        protected override void FindReplace()
        {
            ExecuteSafely(() =>
            {
                UIFactory uif = IocContainer.Instance.Get<UIFactory>();

                // When the dialog closes on an item, that item's view model becomes the selected
                // calc.
                Action<ISearchAndReplaceAction> onClose = (searchableItem) =>
                {
                    this.SelectedExpression = (CalculationViewModel)searchableItem.ViewModel;
                };

                FindReplaceViewDialog view = new FindReplaceViewDialog();


                ISearchAndReplaceAction calcSearchableItem = null;
                List<ISearchAndReplaceAction> calculationSearchables = new List<ISearchAndReplaceAction>();

                // One search entry is built per expression, and the entry for the selected calc is
                // remembered as the starting point.
                foreach (var expression in Expressions)
                {
                    calculationSearchables.Add(new ExpressionSearch { ViewModel = (CalculationViewModel)expression, ConditionalCalc = false });

                    if (this.SelectedExpression == expression)
                    {
                        calcSearchableItem = calculationSearchables.Last();
                    }
                }

                // With no calcs, no dialog opens; otherwise it starts on the selected calc's entry
                // or, if none is selected, the first one.
                if (calculationSearchables.Any())
                {
                    FindReplaceViewModel frvm = new FindReplaceViewModel(calculationSearchables, calcSearchableItem ?? calculationSearchables.First(), onClose);
                    frvm.SetReport(this.report);
                    view.DataContext = frvm;

                    view.ShowDialog();
                    // Settings are saved only after the modal dialog has closed.
                    frvm.SaveSettings();
                }
            });
        }

        /// <summary>
        /// Opens the library to all the calculations available in the report
        /// </summary>
        private void ViewLibrary()
        {
            ExecuteSafely(() =>
            {
                var libProvider = LibraryObjectProvider.CalculatedMember;
                // Evaluated only when the library view calls it, so it reflects the list at that
                // moment; calcs with blank names are left out.
                Func<IEnumerable<AvailableLibraryObjectViewModel>> getAvailablesFunc = () =>
                {
                    var list = new List<AvailableLibraryObjectViewModel>();

                    foreach (CalculationBuilderViewModel calcVM in Expressions.Where(e => !String.IsNullOrWhiteSpace(e.Name)))
                    {
                        // Each entry carries the calc's library object and whether it is
                        // subscribed from the library.
                        AvailableLibraryObjectViewModel libCalcVM = new AvailableLibraryObjectViewModel(new AvailableLibraryObject(calcVM.LibraryObject, libProvider),
                                                                                                        calcVM.IsSubscribedFromLibrary)
                        {
                            IsSubscribed = calcVM.IsSubscribedFromLibrary
                        };

                        list.Add(libCalcVM);
                    }

                    return list.AsEnumerable();
                };

                // The library view gets the list, the tracker and delegates to build, read and set
                // the selection, so it can add or select calcs itself.
                var libraryArgs = new LibraryView.SubsystemLibraryArgs<CalculatedMember, CalculationBuilderViewModel>
                {
                    Collection = Expressions,
                    LibraryObjectProvider = libProvider,
                    Report = report,
                    LibraryChangeTracker = this.libraryChangeTracker,
                    GetAvailableObjectsFunc = getAvailablesFunc,
                    CreateViewModelFunc = (lo) => { return new CalculationViewModel(this.report, (CalculatedMember)lo, this, this.subtotalsViewModel, this.AdvancedFeaturesEnabled, this.allCalculationsFunc, this.exclusionsFunc); },
                    SelectedObjectFunc = () => { return this.SelectedExpression; },
                    SetSelectedObjectAction = (vm) => { this.SelectedExpression = vm; }
                };

                LibraryView.ViewLibraryForSubsystem(libraryArgs);
            });
        }

        /// <summary>
        /// whether the cut command can be executed or not
        /// </summary>
        private bool CanCut()
        {
            // Enabled whenever a calc is selected; Cut and Copy then act on every expression
            // flagged IsSelected.
            return (SelectedExpression != null);
        }

        /// <summary>
        /// cuts the selected calc to the clipboard
        /// </summary>
        private void Cut()
        {
            ExecuteSafely(() =>
            {
                if (CanCut()) //verifies that a calc was selected
                {
                    // Casting each expression to CalculationViewModel throws for any other type,
                    // which ExecuteSafely reports.
                    var selectedExpressions = Expressions.Where(c => ((CalculationViewModel)c).IsSelected);
                    ClipboardHelper.CopyToClipboard(selectedExpressions.Select(c => c.CalculatedMember), fcClipboardIdentifier);

                    // The Where query is lazy and reads Expressions, which DeleteCalc changes, so
                    // the items are listed first; deleting moves the selection each time.
                    var toDelete = selectedExpressions.ToList();
                    foreach (var del in toDelete)
                        DeleteCalc(del);
                }
            });
        }

        /// <summary>
        /// whether the copy command can be executed or not
        /// </summary>
        private bool CanCopy()
        {
            return (SelectedExpression != null);
        }

        /// <summary>
        /// copies the selected calc to the clipboard
        /// </summary>
        private void Copy()
        {
            ExecuteSafely(() =>
            {
                if (CanCopy()) //verifies that a calc was selected
                {
                    // Same selection as Cut, but nothing is removed.
                    var selectedExpressions = Expressions.Where(c => ((CalculationViewModel)c).IsSelected);
                    ClipboardHelper.CopyToClipboard(selectedExpressions.Select(c => c.CalculatedMember), fcClipboardIdentifier);
                }
            });
        }

        /// <summary>
        /// whether the paste command can be executed or not
        /// </summary>
        private bool CanPaste()
        {
            // True only when the clipboard holds data under this screen's own format identifier.
            return ClipboardHelper.CanPaste(fcClipboardIdentifier);
        }

        /// <summary>
        /// pastes the contents of the clipboard into the list
        /// </summary>
        private void Paste()
        {
            ExecuteSafely(() =>
            {
                if (CanPaste()) //verifies clipboard contents are correct
                {
                    IEnumerable<CalculatedMember> calcs = ClipboardHelper.GetFromClipboard<CalculatedMember>(fcClipboardIdentifier); //get the contents of the clipboard

                    // Clearing the selection commits the current calc and lets the first calc
                    // added below become selected.
                    SelectedExpression = null;

                    List<ValidationMessage> validationMessages = new List<ValidationMessage>();

                    foreach (var calc in calcs)
                    {
                        //rename the calc if there's a name conflict
                        string newName = calc.CodeValue.GetValueAsString().GenerateAutoNumberedName(this.Expressions.Select(c => ((CalculatedMemberViewModel)c).Name), int.MaxValue);
                        // The new name comes from the calc's code value, numbered against the
                        // names now in the list; a calc added in an earlier pass is already in
                        // that list, so two pasted calcs with the same name get different names.
                        calc.CodeValue = new Variant(newName);
                        // The unique name is rebuilt under the calc's own dimension from the new
                        // name.
                        calc.UniqueName = calc.Dimension.CreateChildUniqueName(newName);

                        ISecurityInfo securityInfo = IocContainer.Instance.Get<ISecurityInfo>();

                        var argz = new QuasaRia.Core.Olap.Reports.Serialization.OlapResetNonPersistablesEventArgs(this.report, securityInfo);
                        // Rebinds the pasted calc to this report and the current security info;
                        // any validation message it reports rejects that calc.
                        calc.ResetNonPersistables(argz);

                        if (!argz.ValidationMessages.Any())
                        {
                            CalculationViewModel calcVM = new CalculationViewModel(this.report, calc, this, subtotalsViewModel, AdvancedFeaturesEnabled, allCalculationsFunc, exclusionsFunc);
                            // Only calcs that reset without messages are added; the rest are
                            // skipped.
                            Expressions.Add(calcVM);
                            if (this.SelectedExpression == null)
                            {
                                this.SelectedExpression = calcVM;
                            }
                        }
                        else
                        {
                            validationMessages.AddRange(argz.ValidationMessages);
                        }
                    }

                    // All rejected calcs' messages are shown together in one resizable modal after
                    // the loop, while the accepted calcs stay in the list.
                    if (validationMessages.Any())
                    {
                        var showValidationErrors = new ValidationMessagesView(validationMessages);

                        IocContainer.Instance.Get<UIFactory>().ShowModalView(showValidationErrors, "Validation Errors", null, null, null, false, ResizeMode.CanResize, false);
                    }
                }
            });
        }

        private void ExecuteSafely(Action action)
        {
            try
            {
                // Any exception is logged and shown in the message panel rather than rethrown;
                // changes made before the failure are kept.
                action.Invoke();
            }
            catch (Exception ex)
            {
                IocContainer.Instance.Get<ILogger<CalculatedMembersViewModel>>().LogError(ex, "An unexpected error occurred while in the calculation screen.");
                this.MessagePanelViewModel.SetError(
                                new Exception[] { ex },
                                null);
            }
        }
        #endregion

        #endregion

    }
}
