/*
 * Manages the hierarchies of one OLAP report while the user edits them. SetReport fills the list
 * with clones of the report's parent/child hierarchies, so edits stay in view models until Save
 * writes them back to the hierarchies plugin. SetReport must run first: it stores the report, the
 * library change tracker and a snapshot of calculated members that the other methods read. Edits
 * run on a cloned view model in a modal dialog whose OK handler calls ValidateHierarchy inside a
 * progress dialog, and only an accepted edit is copied back. The selected hierarchy is shared
 * state: changing it commits the previous one, and Save makes it the active hierarchy.
 */
namespace QuasaRia.UI.WPF.ViewModels.Hierarchies
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using QuasaRia.Core.Contracts;
    using QuasaRia.Core.ERP.Generic.Hierarchies;
    using QuasaRia.Core.Extensions;
    using QuasaRia.Core.IoC;
    using QuasaRia.Core.Library;
    using QuasaRia.Core.Logging;
    using QuasaRia.Core.Olap;
    using QuasaRia.Core.Olap.Elements;
    using QuasaRia.Core.Olap.Elements.Dimensions;
    using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
    using QuasaRia.Core.Olap.Elements.Hierarchies;
    using QuasaRia.Core.Olap.Elements.Hierarchies.BillOfMaterials;
    using QuasaRia.Core.Olap.Elements.Members.Calculations;
    using QuasaRia.Core.Olap.Library;
    using QuasaRia.Core.Olap.Reports.Serialization;
    using QuasaRia.Core.Reports.Olap;
    using QuasaRia.Core.Reports.Olap.Plugins;
    using QuasaRia.Core.Security.ClaimTypes;
    using QuasaRia.Core.Security.ClaimTypes.ReportDesign.Hierarchies;
    using QuasaRia.Core.Security.SecurityInfo;
    using QuasaRia.Core.Serialization.Reports;
    using QuasaRia.Core.Validation;
    using QuasaRia.UI.WPF.Dialogs;
    using QuasaRia.UI.WPF.Helpers;
    using QuasaRia.UI.WPF.Helpers.Clipboard;
    using QuasaRia.UI.WPF.Helpers.Commands;
    using QuasaRia.UI.WPF.Helpers.Library;
    using QuasaRia.UI.WPF.Models.Progress;
    using QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionTreeView;
    using QuasaRia.UI.WPF.ViewModels.Hierarchies.Import;
    using QuasaRia.UI.WPF.ViewModels.Library;
    using QuasaRia.UI.WPF.ViewModels.Messages;
    using QuasaRia.UI.WPF.Views.Generic.Dimensions;
    using QuasaRia.UI.WPF.Views.Hierarchies;
    using QuasaRia.UI.WPF.Views.Library;
    using QuasaRia.UI.WPF.Views.Progress;
    using Humanizer;

    /// <summary>
    /// Holds the editable copies of a report's hierarchies, the current selection and the commands
    /// that act on them, and writes the result back to the report's plugins.
    /// </summary>
    public class HierarchiesViewModel : QuasaRiaViewModel
    {
        /// <summary>
        /// Set by SetReport; every other method reads it, so none of them can run before SetReport.
        /// </summary>
        private OlapReport report;
        private HierarchyViewModel selectedHierarchy;
        /// <summary>
        /// Created per SetReport call; Save passes it the current view models so library
        /// subscriptions are reconciled with what the user changed.
        /// </summary>
        private LibraryChangeTracker libraryChangeTracker;
        private bool didNotHaveHierarchiesWhenOpened;
        /// <summary>
        /// Save compares this with the hierarchies being saved to decide whether BoM part variables
        /// must be removed from the report.
        /// </summary>
        private bool hadBoMHierarchyWhenOpened;
        /// <summary>
        /// Snapshot of the subsystem calculated members taken when the report was set.
        /// RestoreOriginalHierarchyCalculations puts it back after editing and removal have cleared
        /// them. It stays null when the report had no hierarchies plugin.
        /// </summary>
        private List<CalculatedMember> hierarchyCalculationsWhenOpened;
        /// <summary>
        /// Filled by SetReport with the cube's data dimensions that have at least one importer; its
        /// emptiness drives CanImportHierarchies and the import command's can-execute check.
        /// </summary>
        private IEnumerable<DataDimension> dimensionsWithHierarchyImporters = Enumerable.Empty<DataDimension>();
        /// <summary>
        /// Clipboard format name shared by cut, copy and paste, so paste only offers data written
        /// by this view model's own cut or copy.
        /// </summary>
        private string fcClipboardIdentifier = "FCWholeHierFormat";

        /// <summary>
        /// Builds the commands, each tied to a hierarchy claim type; cut, copy and paste use the
        /// unsecured claim and rely on their can-execute checks instead.
        /// </summary>
        public HierarchiesViewModel()
        {
            var hierClaim = new HierarchyClaimTypes();

            this.DeleteHierarchyCommand = new RelayCommand("Delete Hierarchy", hierClaim.DeleteHierarchy, p => this.DeleteHierarchy(p));
            this.EditHierarchyCommand = new RelayCommand("Edit Hierarchy", hierClaim.EditHierarchies, p => this.EditHierarchy(p));
            this.AddParentChildHierarchyCommand = new RelayCommand("Add Parent/Child Hierarchy", hierClaim.AddHierarchy, p => this.AddNewParentChildHierarchy());
            this.ImportHierarchyCommand = new RelayCommand("Import Hierarchy", hierClaim.ImportHierarchy, p => this.ImportHierarchy(), p => this.CanImportHierarchies);
            this.CutWholeHierarchyCommand = new RelayCommand("Cut", hierClaim.Unsecured, p => this.CutWholeHierarchy(), p => this.CanCutWholeHierarchy());
            this.CopyWholeHierarchyCommand = new RelayCommand("Copy", hierClaim.Unsecured, p => this.CopyWholeHierarchy(), p => this.CanCopyWholeHierarchy());
            this.PasteWholeHierarchyCommand = new RelayCommand("Paste", hierClaim.Unsecured, p => this.PasteWholeHierarchy(), p => this.CanPasteWholeHierarchy());
            this.ViewLibraryCommand = new RelayCommand("View Library", hierClaim.Unsecured, p => this.ViewLibrary());

            // Routes the standard clipboard command bindings to these three commands.
            ClipboardHelper.RegisterCommandBindings(this, this.CutWholeHierarchyCommand, this.CopyWholeHierarchyCommand, this.PasteWholeHierarchyCommand);
        }

        /// <summary>
        /// Gets the hierarchy which is currently being edited.
        /// </summary>
        public HierarchyViewModel SelectedHierarchy
        {
            get => this.selectedHierarchy;

            set
            {
                // Assigning the same instance again does nothing, so no commit and no change
                // notifications.
                if (this.selectedHierarchy != value)
                {
                    // The outgoing hierarchy's pending edits are committed to its model before the
                    // switch, so they are not lost when another hierarchy becomes selected.
                    if (this.selectedHierarchy != null)
                    {
                        this.selectedHierarchy?.CommitChangesToModel();
                    }

                    this.selectedHierarchy = value;
                    this.RaisePropertyChanged(() => this.SelectedHierarchy);
                    // HasSelectedHierarchy is computed from this property, so it must be raised
                    // too for bindings to refresh.
                    this.RaisePropertyChanged(() => this.HasSelectedHierarchy);
                }
            }
        }

        public bool HasSelectedHierarchy => this.SelectedHierarchy != null;

        public ObservableCollection<HierarchyViewModel> Hierarchies { get; } = new ObservableCollection<HierarchyViewModel>();

        public bool CanImportHierarchies => this.dimensionsWithHierarchyImporters.Any();

        public bool AddToHierarchyExpanded { get; private set; }

        public bool ShowAllAddHierarchyNodeOptions { get; private set; }

        /// <summary>
        /// Set whether the planning options for the report are enabled.
        /// </summary>
        public bool IsPlanningEnabledInReport { get; set; }

        /// <summary>
        /// True when any view model reports a change; an empty list gives false.
        /// </summary>
        public bool HasChanges => this.Hierarchies.Any(h => h.HasChanged);

        public RelayCommand DeleteHierarchyCommand { get; private set; }

        public RelayCommand EditHierarchyCommand { get; private set; }

        public RelayCommand AddParentChildHierarchyCommand { get; private set; }

        public RelayCommand AddSubtotalsHierarchyCommand { get; private set; }

        public RelayCommand ImportHierarchyCommand { get; private set; }

        public RelayCommand CutWholeHierarchyCommand { get; private set; }

        public RelayCommand CopyWholeHierarchyCommand { get; private set; }

        public RelayCommand PasteWholeHierarchyCommand { get; private set; }

        public RelayCommand ViewLibraryCommand { get; private set; }

        public MessagePanelViewModel MessagePanelViewModel { get; } = new MessagePanelViewModel();

        /// <summary>
        /// Loads a report into the view model, replacing any previous list. It must be called
        /// before saving, editing or importing, and again to switch to another report.
        /// </summary>
        public void SetReport(OlapReport report, bool addToHierarchyExpanded, bool showAllAddHierarchyNodeOptions)
        {
            Contract.RequiresNotNull(report, nameof(report));

            this.report = report;
            this.AddToHierarchyExpanded = addToHierarchyExpanded;
            this.ShowAllAddHierarchyNodeOptions = showAllAddHierarchyNodeOptions;

            // The list is cleared even when the report has no hierarchies plugin, so a report
            // without one shows an empty list.
            this.Hierarchies.Clear();

            this.libraryChangeTracker = new LibraryChangeTracker(report);

            if (report.PluginManager.Exists<HierarchiesPlugin>())
            {
                // Get is only reached after Exists succeeded, so this reads the existing plugin.
                var hierarchiesPlugin = report.PluginManager.Get<HierarchiesPlugin>();
                var activeHierarchy = hierarchiesPlugin.ActiveHierarchy();
                var hierarchiesInPlugin = hierarchiesPlugin.Hierarchies();

                // Only parent/child hierarchies are loaded. Each is cloned so edits do not reach
                // the plugin until Save calls SetHierarchies.
                foreach (var pcHierarchy in hierarchiesInPlugin.OfType<ParentChildHierarchy>())
                {
                    var newVm = this.Create(pcHierarchy.Clone() as Hierarchy);
                    this.Hierarchies.Add(newVm);

                    // Compared against the plugin's original object, not the clone, so the match
                    // works before cloning changes identity.
                    if (pcHierarchy == activeHierarchy)
                    {
                        // Assigning the selection here commits any earlier selection; on the first
                        // match that earlier value is whatever was selected before this call.
                        this.SelectedHierarchy = newVm;
                    }
                }

                // Counted over every hierarchy in the plugin, not only the parent/child ones added
                // to the list.
                this.didNotHaveHierarchiesWhenOpened = !hierarchiesInPlugin.Any();
                this.hadBoMHierarchyWhenOpened = hierarchiesInPlugin.OfType<BillOfMaterialsHierarchy>().Any();

                var calculationsPlugin = report.PluginManager.GetIfExists<CalculationPlugin>();
                // ToList takes a copy of the current members, so later calls that clear the
                // subsystem calculations do not alter the snapshot.
                this.hierarchyCalculationsWhenOpened = calculationsPlugin != null ? calculationsPlugin.SubsystemCalculatedMembers.ToList() : null;

                // Starts tracking from the freshly loaded list, so later library changes are
                // measured against this state.
                this.libraryChangeTracker.TrackChanges(this.Hierarchies.OfType<ILibraryObjectViewModel>());
            }

            // Runs whether or not the hierarchies plugin exists, so import can be offered for a
            // report without hierarchies.
            this.dimensionsWithHierarchyImporters = report.Schema.GetDimensions(report.CubeUniqueName).OfType<DataDimension>().Where(d => d.HierarchyImporters.Any()).AsEnumerable();
            // CanImportHierarchies depends on the field just set and has no setter that would
            // raise this itself.
            this.RaisePropertyChanged(() => this.CanImportHierarchies);
        }

        /// <summary>
        /// Saving should generally happen in the calling window (ConfigureHierarchyWindow and ReportDesignerWindow)
        /// but there is some extra logic here that determines, for example, what the active hierarchy should be in a report.
        /// </summary>
        public virtual bool Save()
        {
            // Stays true unless library reconciliation reports problems; hierarchy errors are
            // thrown instead of returned.
            var didSaveWithoutErrors = true;
            var hierarchiesPlugin = this.report.PluginManager.GetIfExists<HierarchiesPlugin>();

            // The plugin is created only when there is something to save. If both the plugin and
            // the list are missing, hierarchiesPlugin stays null and there are no hierarchies to
            // write.
            if (hierarchiesPlugin == null && this.Hierarchies.Any())
            {
                hierarchiesPlugin = this.report.PluginManager.Get<HierarchiesPlugin>();
            }

            // Collects the model objects of every view model in display order; that order is what
            // SetHierarchies receives.
            var hierarchies = new List<Hierarchy>();

            foreach (var hierarchyViewModel in this.Hierarchies)
            {
                hierarchies.Add(hierarchyViewModel.Hierarchy);
            }

            // The selected hierarchy becomes the report's active one; null is resolved below.
            var active = this.SelectedHierarchy?.Hierarchy;

            // Library changes are handled before the null plugin check, so they run even when
            // there is nothing to write to the hierarchies plugin.
            var libraryExceptions = this.libraryChangeTracker.HandleChanges(this.Hierarchies.OfType<ILibraryObjectViewModel>(), this.MessagePanelViewModel, LibraryObjectProvider.Subsystem);

            if (libraryExceptions.Any())
            {
                // Joins each library error on its own line, skipping empty ones, into a single
                // warning.
                var errors = libraryExceptions.Select(ex => ex.Error).JoinNonNullOrWhitespace(Environment.NewLine);

                this.MessagePanelViewModel.SetWarning(errors);

                didSaveWithoutErrors = false;
            }

            if (hierarchiesPlugin == null)
            {
                // Reached only when the report never had the plugin and the list is empty; there
                // is nothing further to write.
                return didSaveWithoutErrors;
            }

            // The active type is chosen in priority order: a listed hierarchy, then a non-empty
            // subtotals hierarchy if one was already in use, otherwise none.
            if (hierarchies.Any())
            {
                hierarchiesPlugin.ActiveHierarchyType = HierarchiesPlugin.ReportActiveHierarchyType.Hierarchy;

                if (active == null)
                {
                    // With hierarchies present but none selected, the first one in the list
                    // becomes active.
                    active = hierarchies.First();
                }
            }
            else if (hierarchiesPlugin.ActiveHierarchyType != HierarchiesPlugin.ReportActiveHierarchyType.None && !hierarchiesPlugin.SubtotalsHierarchy.IsEmpty)
            {
                hierarchiesPlugin.ActiveHierarchyType = HierarchiesPlugin.ReportActiveHierarchyType.Subtotals;
            }
            else
            {
                hierarchiesPlugin.ActiveHierarchyType = HierarchiesPlugin.ReportActiveHierarchyType.None;
            }

            // SetHierarchies returns a collection of exceptions rather than throwing; each message
            // becomes one line of a single HierarchyException.
            var hierExceptions = hierarchiesPlugin.SetHierarchies(hierarchies, active);

            if (hierExceptions.Any())
            {
                var hierarchyErrors = hierExceptions.Select(ex => ex.Message).JoinNonNullOrWhitespace(Environment.NewLine);
                throw new HierarchyException(hierarchyErrors);
            }

            // When a BoM hierarchy existed at load time and none is being saved, every BOM part
            // variable is removed from the variables plugin and all other variables are kept.
            if (this.hadBoMHierarchyWhenOpened && !hierarchies.OfType<BillOfMaterialsHierarchy>().Any())
            {
                var plugin = this.report.PluginManager.Get<VariablesPlugin>();
                var allValues = plugin.AllVariables();
                var valuesToKeep = allValues.Where(v => !(v is BOMPartVariableDimension));

                plugin.SetVariables(valuesToKeep);
            }

            return didSaveWithoutErrors;
        }

        /// <summary>
        /// Sets the SelectedNode property from the HierarchyConfigViewModelSelectorUserControl that lets you choose a node
        /// OR sets the SelectedNode property on HierarchyViewModel because you are doing validation selection.
        /// </summary>
        /// <param name="newValue"></param>
        public void SetSelectedNode(object newValue)
        {
            // Only a parent/child hierarchy has nodes to select; with any other selection, or
            // none, the call does nothing.
            if (this.SelectedHierarchy is ParentChildHierarchyViewModel hierarchyViewModel)
            {
                // Null clears the node selection.
                if (newValue == null)
                {
                    hierarchyViewModel.SelectedNode = null;
                    return;
                }

                var node = newValue as HierarchyNodeViewModel;

                // A model node is mapped to the view model that wraps it in the selected
                // hierarchy; if it is not found, the current node selection is left unchanged.
                if (node == null && newValue is ParentChildNode parentChildNode)
                {
                    node = hierarchyViewModel.FindNodeViewModel(parentChildNode);
                }

                if (node != null)
                {
                    hierarchyViewModel.SelectedNode = node;
                }
            }
        }

        /// <summary>
        /// Handles checking if we are doing validation selection and happens to hit a hierarchy print (before
        /// another call to OK in HierarchyConfigrationTabView) so we need to set it right away rather than wait
        /// for the view to show (it is still hidden). I divided it up into the top part of deciding whether the
        /// hierarchy exists in our available list and setting the SelectedHierarchy. If HierarchyView tab (above this one)
        /// then SelectedHierarchy gets toggled with bindings, but if we stay on this tab then only method that is
        /// overridden for the hierarchy (SetSelectedNode).
        /// </summary>
        /// <param name="vm"></param>
        public void ValidationSelection(ValidationMessage vm)
        {
            ParentChildNode node = null;

            // A node view model is unwrapped to its model node so its owning hierarchy can be
            // read; any other object type leaves node null.
            if (vm.ValidatedObject is HierarchyNodeViewModel hnvm)
            {
                node = hnvm.HierarchyNode;
            }
            else
            {
                node = vm.ValidatedObject as ParentChildNode;
            }

            if (node != null)
            {
                var hier = node.Hierarchy;
                // With no hierarchy selected, the owning hierarchy is looked up and selected.
                if (hier != this.selectedHierarchy?.Hierarchy)
                {
                    // The owning hierarchy is matched by name among the listed view models; if
                    // none matches, the selection becomes null and SetSelectedNode then does
                    // nothing.
                    this.SelectedHierarchy = this.Hierarchies.FirstOrDefault(h => h.Name == hier.Name);
                }
            }

            // Passes the original object, not the unwrapped node, because SetSelectedNode accepts
            // either form.
            this.SetSelectedNode(vm.ValidatedObject);
        }

        /// <summary>
        /// Commits, assembles and validates one hierarchy view model, reporting progress at 10, 25,
        /// 50 and 100 percent. Failures are turned into error messages instead of being thrown, so
        /// the caller sees one combined list.
        /// </summary>
        public IEnumerable<ValidationMessage> ValidateHierarchy(ProgressDialog progressDialog, HierarchyViewModel hierViewModel)
        {
            var validationMessages = new List<ValidationMessage>();
            int progress = 10;

            // The dialog is expected to be open already; this only updates its text and
            // percentage.
            progressDialog.DisplayProgressPercentage(progress, "Checking for changes");

            using (new QuasaRiaWaitCursor())
            {
                // Update properties of view model which may not have been bound in XAML yet
                try
                {
                    // The two try blocks are separate, so a failure to commit view-model
                    // properties still lets assembly and validation run and report their own
                    // messages.
                    hierViewModel?.CommitChangesToModel();
                }
                catch (Exception ex)
                {
                    var valMessage = new ValidationMessage()
                    {
                        Level = ValidationLevel.Error,
                        Message = "An error occurred while committing changes to " + hierViewModel?.Name + ".  Error: " + ex.Message + ".",
                    };

                    // A HierarchyException carries the failing node, which is attached to the
                    // message so selecting it can navigate to that node; other exceptions are
                    // logged instead.
                    if (ex is HierarchyException hierEx)
                    {
                        valMessage.ValidatedObject = hierEx.Node;
                    }
                    else
                    {
                        IocContainer.Instance.Get<IOldLogger>().Error<HierarchyViewModel>(ex.Message, ex);
                    }

                    validationMessages.Add(valMessage);
                }

                try
                {
                    // Assembly runs before committing to the hierarchy, and validation runs last
                    // on the assembled result.
                    hierViewModel.AssembleHierarchy();

                    progress = 25;
                    progressDialog.DisplayProgressPercentage(progress, "Committing changes");
                    hierViewModel.CommitChangesToHierarchy();

                    progress = 50;
                    progressDialog.DisplayProgressPercentage(progress, $"Validating {hierViewModel.Name}");
                    var validationMessagesForHier = hierViewModel.Validate();
                    validationMessages.AddRange(validationMessagesForHier);
                }
                catch (Exception ex)
                {
                    var valMessage = new ValidationMessage()
                    {
                        Level = ValidationLevel.Error,
                        Message = "An error occurred while saving changes to the " + hierViewModel.Name + " hierarchy.  Error: " + ex.Message + ".",
                    };

                    if (ex is HierarchyException hierEx)
                    {
                        valMessage.ValidatedObject = hierEx.Node;
                    }
                    else
                    {
                        IocContainer.Instance.Get<IOldLogger>().Error<HierarchyViewModel>(ex.Message, ex);
                    }

                    validationMessages.Add(valMessage);
                }

                // Reaches 100 percent whether or not either step failed.
                progressDialog.DisplayProgressPercentage(100, "Validation Complete");
            }

            return validationMessages.AsEnumerable();
        }

        /// <summary>
        /// Puts back the calculated members captured by SetReport, undoing the clearing done by
        /// editing and removal; does nothing if no snapshot was taken or the report has no
        /// calculation plugin.
        /// </summary>
        public void RestoreOriginalHierarchyCalculations()
        {
            if (this.hierarchyCalculationsWhenOpened != null)
            {
                this.report.PluginManager.GetIfExists<CalculationPlugin>()?.SetSubsystemCalcs(CalculationOwner.SystemHierarchy, this.hierarchyCalculationsWhenOpened);
            }
        }

        #region Private Methods

        /// <summary>
        /// Creates a parent/child hierarchy on a down-axis dimension, pre-fills an aggregation
        /// node, opens it in the edit dialog and adds it only if the user accepts.
        /// </summary>
        private void AddNewParentChildHierarchy()
        {
            var factory = IocContainer.Instance.Get<UIFactory>();
            var downDimensions = this.report.DownAxis.Dimensions;
            var lastDownDimension = downDimensions.LastOrDefault();

            Dimension selected = null;

            // With exactly one down dimension it is used directly and no picker is shown; with
            // none, the picker opens with an empty list.
            if (downDimensions.Count() == 1)
            {
                selected = lastDownDimension;
            }
            else
            {
                var dimControl = IocContainer.Instance.Get<DimensionTreeView>();
                dimControl.MinHeight = 500;
                dimControl.MinWidth = 300;

                // Whitespace dimensions are excluded from the picker. The query runs separately
                // for each collection below, so the two collections hold their own view model
                // objects and the default selection is set in each.
                var dimViewModels = downDimensions.Where(d => !(d is WhitespaceDimension)).Select(d => DimensionViewModel.Create(d));
                dimControl.AvailableDimensions = new ObservableCollection<DimensionViewModel>(dimViewModels);
                dimControl.CuratedDimensions = new ObservableCollection<DimensionViewModel>(dimViewModels);

                // The last down dimension is preselected as the default choice.
                if (lastDownDimension != null)
                {
                    var dim1 = dimControl.AvailableDimensions.FirstOrDefault(d => d.Dimension == lastDownDimension);
                    if (dim1 != null)
                    {
                        dim1.IsSelected = true;
                    }

                    var dim2 = dimControl.CuratedDimensions.FirstOrDefault(d => d.Dimension == lastDownDimension);
                    if (dim2 != null)
                    {
                        dim2.IsSelected = true;
                    }
                }

                // Blocks OK until a field is chosen; the message is at Info level.
                var validate = new QuasaRiaViewModel.ValidateDelegate(() =>
                    {
                        var validationMessages = new List<ValidationMessage>();

                        if (dimControl.SelectedDimension == null)
                        {
                            validationMessages.Add(
                                new ValidationMessage()
                                {
                                    Level = ValidationLevel.Info,
                                    Message = "Please select a field.",
                                });
                        }

                        return validationMessages;
                    });

                if (factory.ShowModalView(dimControl, "Select Field", validate))
                {
                    selected = dimControl.SelectedDimension.Dimension;
                }
            }

            if (selected != null)
            {
                // The new hierarchy is named after the plural of the dimension caption,
                // auto-numbered against the names of existing hierarchies; for example, a caption
                // of Account gives Accounts, with a number added if that name is taken.
                var pluralized = selected.Caption.Pluralize();
                var hier = new ParentChildHierarchy(selected)
                {
                    DefaultExpandCollapseBehavior = DefaultExpandCollapseBehavior.Expanded,
                };

                hier.UniqueName = selected.CreateChildUniqueName(pluralized.GenerateAutoNumberedName(this.Hierarchies.Select(h => NameUtils.ToName(h.Hierarchy.UniqueName))));
                var vm = new ParentChildHierarchyViewModel(this.report, hier, this);

                // Because it always add a total node to any dimension ancestor
                // that you select.  It does this to simplify for the user by adding something
                // which is always needed.
                vm.AddAggregationNodeCommand.Execute(null);
                // Marks the new hierarchy active; once the user accepts, the others are cleared
                // before it is added.
                vm.IsActive = true;
                vm.AddToHierarchyExpanded = true;

                // If the edit dialog is cancelled, the new hierarchy is discarded and the list is
                // unchanged.
                if (this.EditHierarchy(vm))
                {
                    this.UnselectAllHierarchies();
                    this.AddNewViewModel(vm);
                }
            }
        }

        private void UnselectAllHierarchies()
        {
            this.Hierarchies.ForEach(h => h.IsActive = false);
        }

        private void AddNewViewModel(HierarchyViewModel vm)
        {
            this.Hierarchies.Add(vm);
            this.SelectedHierarchy = vm;
        }

        /// <summary>
        /// Removes the hierarchy passed as the command parameter, but only after the user confirms
        /// with OK.
        /// </summary>
        private void DeleteHierarchy(object p)
        {
            var hierarchyViewModel = (HierarchyViewModel)p;

            if (IocContainer.Instance.Get<UIFactory>().ShowMessageBox("Are you sure you want to delete " + hierarchyViewModel.Name + "?  This cannot be undone.", "Confirm Delete", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
            {
                this.RemoveHierarchy(hierarchyViewModel);
            }
        }

        /// <summary>
        /// Edits a clone, so cancelling leaves the listed hierarchy untouched; only when OK
        /// completes is the clone's hierarchy copied back into the existing view model.
        /// </summary>
        private void EditHierarchy(object param)
        {
            var hier = (HierarchyViewModel)param;
            // Selecting first commits any edits pending on the previous selection, and on this
            // one, before it is cloned.
            this.SelectedHierarchy = hier;
            var tempVM = this.Create((Hierarchy)hier.Hierarchy.Clone());

            if (this.EditHierarchy(tempVM))
            {
                hier.SetHierarchy(tempVM.Hierarchy);
            }
        }

        /// <summary>
        /// Shows the modal edit dialog for the given view model and returns whether the user
        /// completed it with OK.
        /// </summary>
        private bool EditHierarchy(HierarchyViewModel hierarchyViewModel)
        {
            var view = IocContainer.Instance.Get<EditHierarchyView>();
            view.HierarchyViewModel = hierarchyViewModel;

            var factory = IocContainer.Instance.Get<UIFactory>();

            // This is so Calculated Members column (Measures in Edit Hierarchy) doesn't have any in it.
            this.report.PluginManager.GetIfExists<CalculationPlugin>()?.SetSubsystemCalcs(CalculationOwner.SystemHierarchy, Enumerable.Empty<CalculatedMember>());

            // OK runs validation inside a progress dialog. The dialog stays open if any message is
            // returned, whatever its level, or if the work was cancelled or failed.
            EventHandler<ButtonClickEventArgs> okEvent = (s, a) =>
            {
                var progressDialog = new ProgressDialog(null, new ProgressSettingsModel() { ShowCancelButton = true, ShowProgressBarIndeterminate = false });

                Action startingWork = () =>
                {
                    var validationMessages = this.ValidateHierarchy(progressDialog, view.HierarchyViewModel);
                    a.CanContinue = !validationMessages.Any();
                    a.ValidationMessages = validationMessages;
                };

                var result = progressDialog.DoWork(startingWork);
                // Combines the validation result with the progress dialog's outcome, so a
                // cancelled or failed run blocks closing even when no messages were produced.
                a.CanContinue = a.CanContinue && !result.Cancelled && result.Error == null;
            };

            // Cancel asks for confirmation only when the hierarchy has changes; otherwise it
            // closes without asking.
            EventHandler<ButtonClickEventArgs> cancelEvent = (s, a) =>
                {
                    if (view.HierarchyViewModel.HasChanged)
                    {
                        string message = "Are you sure you want to discard your changes?";
                        a.CanContinue = factory.ShowMessageBox(message, "Discard Changes", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes ? true : false;
                    }
                };

            var pcVm = hierarchyViewModel as ParentChildHierarchyViewModel;
            if (pcVm != null)
            {
                // The expand and show-all settings are passed in before the dialog and read back
                // after it, so the user's choice carries over to the next edit.
                pcVm.AddToHierarchyExpanded = this.AddToHierarchyExpanded;
                pcVm.ShowAllAddHierarchyNodeOptions = this.ShowAllAddHierarchyNodeOptions;
            }

            // The last argument lets the dialog select the node tied to a validation error.
            bool didComplete = factory.ShowModalView(view, "Edit Hierarchy", okEvent, cancelEvent, view.HierarchyViewModel.SelectValidationErrorNode);

            if (didComplete)
            {
                try
                {
                    // After OK the edits are committed and assembled again. A failure is shown in
                    // the message panel rather than thrown, and the method still returns true.
                    hierarchyViewModel.CommitChangesToHierarchy();
                    hierarchyViewModel.AssembleHierarchy();
                }
                catch (Exception ex)
                {
                    if (!(ex is HierarchyException))
                    {
                        IocContainer.Instance.Get<IOldLogger>().Error<HierarchiesViewModel>(ex.Message, ex);
                    }

                    this.MessagePanelViewModel.SetError(new[] { ex }, "An error occurred while saving the hierarchy.");
                }
            }

            this.AddToHierarchyExpanded = pcVm.AddToHierarchyExpanded;
            this.ShowAllAddHierarchyNodeOptions = pcVm.ShowAllAddHierarchyNodeOptions;

            return didComplete;
        }

        /// <summary>
        /// Removes a view model, clears the subsystem calculated members, and selects its
        /// neighbour. For example, removing the item at index 2 selects the new item at index 1;
        /// removing index 0 selects the new first item, or null when the list is empty.
        /// </summary>
        private void RemoveHierarchy(HierarchyViewModel hier)
        {
            var index = this.Hierarchies.IndexOf(hier);

            this.Hierarchies.Remove(hier);

            this.report.PluginManager.GetIfExists<CalculationPlugin>()?.SetSubsystemCalcs(CalculationOwner.SystemHierarchy, Enumerable.Empty<CalculatedMember>());

            // The index is stepped back to select the item before the removed one; a removed item
            // that was not in the list gives -1 here minus one, which also falls to the first
            // item.
            index--;

            if (index >= 0)
            {
                this.SelectedHierarchy = this.Hierarchies[index];
            }
            else
            {
                this.SelectedHierarchy = this.Hierarchies.FirstOrDefault();
            }
        }

        /// <summary>
        /// Wraps a model hierarchy in its view model; only parent/child hierarchies are supported
        /// and any other type throws NotImplementedException.
        /// </summary>
        private HierarchyViewModel Create(Hierarchy hierarchy)
        {
            Contract.RequiresNotNull(hierarchy, nameof(hierarchy));

            if (hierarchy is ParentChildHierarchy pcHier)
            {
                return ParentChildHierarchyViewModel.Create(this.report, pcHier, this);
            }

            throw new NotImplementedException("Unknown hierarchy type: " + hierarchy.GetType().Name + ".");
        }

        /// <summary>
        /// Shows the import dialog for the dimensions that have importers and appends the checked
        /// hierarchies, renamed where needed and trimmed when options apply. The first one imported
        /// becomes active.
        /// </summary>
        private void ImportHierarchy()
        {
            var control = IocContainer.Instance.Get<HierarchyImportView>();

            try
            {
                // Passes the dimensions and report to the dialog before it is shown.
                control.ViewModel.SetDimensions(this.dimensionsWithHierarchyImporters, this.report);
            }
            catch (BillOfMaterialsInvalidPartException)
            {
                // at this point this means that the exception is recoverable and the users has been notified
            }

            // Nothing is imported unless the dialog is accepted.
            if (IocContainer.Instance.Get<UIFactory>().ShowModalView(control, "Import Hierarchies"))
            {
                try
                {
                    using (new QuasaRiaWaitCursor())
                    {
                        // Commit runs before the checked hierarchies are read, so the list
                        // reflects the dialog's final state.
                        control.ViewModel.Commit();

                        var hierarchies = control.ViewModel.HierarchiesInDimension.Where(h => h.IsChecked).Select(h => h.Hierarchy);
                        var didRequestLimitedBoMDataImport = control.ViewModel.ImportOptionsAvailable;

                        var bomHierarchies = hierarchies.OfType<BillOfMaterialsHierarchy>();

                        // At most one BoM hierarchy may exist in a report: an import that would
                        // add a second, or that contains more than one, is rejected as a whole
                        // with an info message and nothing is added.
                        if (this.Hierarchies.OfType<BillOfMaterialsHierarchyViewModel>().Any() && bomHierarchies.Any())
                        {
                            this.MessagePanelViewModel.SetInfo("Only one Bill of Materials hierarchy can be imported into a report.  Please delete the existing Bill of Materials hierarchy before importing a new one.", true);
                        }
                        else if (bomHierarchies.Count() > 1)
                        {
                            this.MessagePanelViewModel.SetInfo("Only one Bill of Materials hierarchy can be imported into a report.", true);
                        }
                        else
                        {
                            HierarchyViewModel hierarchyToBeActivated = null;

                            foreach (var hierarchy in hierarchies)
                            {
                                var name = NameUtils.ToName(hierarchy.UniqueName);
                                var needsAltName = false;

                                // A BoM hierarchy is always renamed, starting from a fixed name,
                                // whether or not it collides.
                                if (hierarchy is BillOfMaterialsHierarchy)
                                {
                                    name = "Selected BoM";
                                    needsAltName = true;
                                }

                                // Suffixes are appended until the name is unique, ignoring case,
                                // with each number added to the previous result; for example, if
                                // Parts and Parts 2 both exist, the name becomes Parts 2 and then
                                // Parts 2 3.
                                var index = 2;

                                while (this.Hierarchies.Any(h => h.Name.Equals(name, StringComparison.OrdinalIgnoreCase)))
                                {
                                    name = $"{name} {index}";
                                    index++;
                                    needsAltName = true;
                                }

                                if (needsAltName)
                                {
                                    // The new unique name is built under the hierarchy's own
                                    // dimension from the chosen display name.
                                    hierarchy.UniqueName = hierarchy.GetDimension().CreateChildUniqueName(name);
                                }

                                // Trimming applies only when the dialog offered import options;
                                // TrimHierarchy then decides the depth.
                                if (didRequestLimitedBoMDataImport)
                                {
                                    this.TrimHierarchy(hierarchy, control.ViewModel);
                                }

                                var hierViewModel = this.Create(hierarchy);

                                // Newly imported hierarchies have to be flagged as changed manually.
                                hierViewModel.HasChanged = true;
                                // Each hierarchy is added before the next one's name is checked,
                                // so names in the same batch are also kept unique.
                                this.Hierarchies.Add(hierViewModel);

                                // HierarchyNodeViewModelControl.xaml is using the HierarchyViewModel not the hierarchy.
                                hierViewModel.CommitChangesToHierarchy();

                                if (hierarchyToBeActivated == null)
                                {
                                    hierarchyToBeActivated = hierViewModel;
                                }
                            }

                            // Clears the active flag on every hierarchy and sets it on the first
                            // one imported; if nothing was checked, the flags are left alone.
                            if (hierarchyToBeActivated != null)
                            {
                                this.Hierarchies.ForEach(h => h.IsActive = false);
                                hierarchyToBeActivated.IsActive = true;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including one during Commit, is shown in the message panel and
                    // logged; hierarchies added before the failure stay in the list.
                    var error = "An unexpected error occurred while importing a hierarchy.";

                    this.MessagePanelViewModel.SetError(new[] { ex }, error);
                    IocContainer.Instance.Get<IOldLogger>().Error<HierarchiesViewModel>(error, ex);
                }
            }
        }

        /// <summary>
        /// Cuts a parent/child hierarchy down to the level chosen in the import dialog; the
        /// whole-hierarchy option and other hierarchy types are left unchanged.
        /// </summary>
        private void TrimHierarchy(Hierarchy hierarchy, HierarchyImportViewModel viewModel)
        {
            if (viewModel.ImportLevelOption != HierarchyImportViewModel.ImportLevelOptions.WholeHierarchy)
            {
                if (hierarchy is ParentChildHierarchy pcHier)
                {
                    if (viewModel.ImportLevelOption == HierarchyImportViewModel.ImportLevelOptions.LeavesAndImmediateParent)
                    {
                        pcHier.TrimToLeafNodesAndImmediateParent();
                    }
                    else if (viewModel.ImportLevelOption == HierarchyImportViewModel.ImportLevelOptions.SpecificLevel)
                    {
                        pcHier.TrimToDepth(viewModel.ImportLevel);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the library view for hierarchies, passing delegates through which it reads and
        /// changes this list, its selection and the change tracker.
        /// </summary>
        private void ViewLibrary()
        {
            var libraryProvider = LibraryObjectProvider.Subsystem;

            Func<IEnumerable<AvailableLibraryObjectViewModel>> getAvailableObjectsFunc = () =>
            {
                var availableObjects = new List<AvailableLibraryObjectViewModel>();

                // Unnamed hierarchies are never offered to the library, nor those the plugin
                // reports as not allowed.
                var hierarchies = this.Hierarchies.Where(h => !string.IsNullOrWhiteSpace(h.Name));

                foreach (var hierarchyViewModel in hierarchies)
                {
                    if (HierarchiesPlugin.CanAddHierarchyToLibrary(hierarchyViewModel.Hierarchy))
                    {
                        var availHier = new AvailableLibraryObject(((ILibraryObjectViewModel)hierarchyViewModel).LibraryObject, libraryProvider);
                        // The subscribed state is passed both to the constructor and to
                        // IsSubscribed.
                        var vm = new AvailableLibraryObjectViewModel(availHier, hierarchyViewModel.IsSubscribedFromLibrary) { IsSubscribed = hierarchyViewModel.IsSubscribedFromLibrary };
                        availableObjects.Add(vm);
                    }
                }

                return availableObjects.AsEnumerable();
            };

            LibraryView.ViewLibraryForSubsystem
            (
                new LibraryView.SubsystemLibraryArgs<ParentChildHierarchy, HierarchyViewModel>
                {
                    Collection = this.Hierarchies,
                    LibraryObjectProvider = libraryProvider,
                    Report = this.report,
                    LibraryChangeTracker = this.libraryChangeTracker,
                    GetAvailableObjectsFunc = getAvailableObjectsFunc,
                    CreateViewModelFunc = (lo) => this.Create((Hierarchy)lo),
                    SelectedObjectFunc = () => this.SelectedHierarchy,
                    SetSelectedObjectAction = (vm) => this.SelectedHierarchy = vm,
                });
        }

        private bool CanCutWholeHierarchy()
        {
            return this.selectedHierarchy != null;
        }

        /// <summary>
        /// Cut is a copy to the clipboard followed by removal, so the neighbour becomes selected as
        /// in RemoveHierarchy.
        /// </summary>
        private void CutWholeHierarchy()
        {
            if (this.CanCutWholeHierarchy())
            {
                // Writes a one-item array of the model hierarchy under the shared clipboard
                // format.
                ClipboardHelper.CopyToClipboard(new[] { this.selectedHierarchy.Hierarchy }, this.fcClipboardIdentifier);
                this.RemoveHierarchy(this.selectedHierarchy);
            }
        }

        private bool CanCopyWholeHierarchy()
        {
            return this.selectedHierarchy != null;
        }

        private void CopyWholeHierarchy()
        {
            if (this.CanCopyWholeHierarchy())
            {
                ClipboardHelper.CopyToClipboard(new[] { this.selectedHierarchy.Hierarchy }, this.fcClipboardIdentifier);
            }
        }

        private bool CanPasteWholeHierarchy()
        {
            return ClipboardHelper.CanPaste(this.fcClipboardIdentifier);
        }

        /// <summary>
        /// Adds the first hierarchy found on the clipboard under the shared format as a new entry;
        /// paste does not change the selection.
        /// </summary>
        private void PasteWholeHierarchy()
        {
            if (this.CanPasteWholeHierarchy())
            {
                var hierarchy = ClipboardHelper.GetFromClipboard<Hierarchy>(this.fcClipboardIdentifier).FirstOrDefault();

                if (hierarchy != null)
                {
                    var security = IocContainer.Instance.Get<ISecurityInfo>();
                    var resetArgs = new OlapResetNonPersistablesEventArgs(this.report, security);
                    // Resets the parts of the pasted hierarchy that are not persisted, against
                    // this report and the current security info, before it is used here.
                    hierarchy.ResetNonPersistables(resetArgs);

                    // The cast requires the clipboard to hold a parent/child hierarchy. The name
                    // is auto-numbered against the existing names and bracketed under the
                    // dimension's unique name; for example, Accounts, when taken, becomes a
                    // numbered variant under the same dimension.
                    hierarchy.UniqueName = ((ParentChildHierarchy)hierarchy).Dimension.UniqueName + ".[" + hierarchy.Name.GenerateAutoNumberedName(this.Hierarchies.Select(h => h.Name)) + "]";

                    var hierViewModel = this.Create(hierarchy);
                    // Added after any selection change, so the current selection stays on whatever
                    // was selected before the paste.
                    this.Hierarchies.Add(hierViewModel);
                }
            }
        }
        #endregion
    }
}
