using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Controls;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Helpers;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Licencing;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Security;
using QuasaRia.Core.Olap.Elements.Dimensions.Connections;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members.Connections;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Selections.Variables;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap.Axes;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Security.ClaimTypes.ReportDesign.Columns;
using QuasaRia.Core.Security.ClaimTypes.ReportDesign.Selections;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.UI.WPF.Dialogs;
using QuasaRia.UI.WPF.Helpers.DragDrop;
using QuasaRia.UI.WPF.Helpers.Selections;
using QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionTreeView;
using QuasaRia.UI.WPF.ViewModels.Selections.ControlTypes;
using QuasaRia.UI.WPF.ViewModels.Selections.Variables;
using QuasaRia.UI.WPF.Views.DataDictionary;
using static QuasaRia.UI.WPF.Views.Generic.Dimensions.DimensionTreeView;
using GongSolutions.Wpf.DragDrop;
using Humanizer;

namespace QuasaRia.UI.WPF.ViewModels.Selections
{
    /// <summary>
    /// The SelectionsViewModel represents a view model for a collection
    /// of selections in a report.
    /// </summary>
    public class SelectionsViewModel : QuasaRiaViewModel, IDropTarget, IDisposable
    {
        // selections are normally always removeable
        // (except for measures and connection dimensions in FR and settlement reports)
        // (MTD-133)
        private bool canRemoveAllSelections = true;

        // Width of all selectors. It is double.NaN by default which will
        // make the selector fill the available space
        // (it can be set to DefaultSelectorWidth to make the selectors take DefaultSelectorWidth)
        private double selectorWidth = double.NaN;

        /// <summary>
        /// True if CanModifySelectionOrder and false otherwise.
        /// </summary>
        public bool CanModifySelectionOrder { get; set; } = true;

        /// <summary>
        /// DefaultSelectorWidth.
        /// </summary>
        public static double DefaultSelectorWidth = 200;

        /// <summary>
        /// Gets the Report.
        /// </summary>
        public OlapReport Report { get; }

        /// <summary>
        /// Gets the HideSelectionCommand.
        /// </summary>
        public RelayCommand HideSelectionCommand { get; }

        /// <summary>
        /// True if ShowRemoveSelectionButton and false otherwise.
        /// </summary>
        public bool ShowRemoveSelectionButton { get; set; } = true;

        /// <summary>
        /// Gets the RemoveSelectionCommand.
        /// </summary>
        public RelayCommand RemoveSelectionCommand { get; }

        /// <summary>
        /// Gets the AddSelectionToColumnsCommand.
        /// </summary>
        public RelayCommand AddSelectionToColumnsCommand { get; }

        /// <summary>
        /// Gets the ViewFieldHelpCommand.
        /// </summary>
        public RelayCommand ViewFieldHelpCommand { get; }

        private bool canEditVariables;
        /// <summary>
        /// Gets or sets the EditVariablesCommand.
        /// </summary>
        public RelayCommand EditVariablesCommand { get; set; }

        /// <summary>
        /// Gets or sets the CanEditVariables.
        /// </summary>
        public bool CanEditVariables
        {
            get { return canEditVariables; }
            set
            {
                if (canEditVariables != value)
                {
                    canEditVariables = value;
                    RaisePropertyChanged(() => CanEditVariables);
                    RaisePropertyChanged(() => VariablesButtonVisibleInSelections);
                }
            }
        }

        /// <summary>
        /// Gets or sets the SelectorWidth.
        /// </summary>
        public double SelectorWidth
        {
            get { return selectorWidth; }
            set
            {
                if (selectorWidth != value)
                {
                    selectorWidth = value;
                    RaisePropertyChanged(() => SelectorWidth);
                }
            }
        }

        private bool hasRuntimeEditableVariables;
        /// <summary>
        /// Gets or sets the HasRuntimeEditableVariables.
        /// </summary>
        public bool HasRuntimeEditableVariables
        {
            get { return hasRuntimeEditableVariables; }
            set
            {
                if (hasRuntimeEditableVariables != value)
                {
                    hasRuntimeEditableVariables = value;
                    RaisePropertyChanged(() => HasRuntimeEditableVariables);
                    RaisePropertyChanged(() => VariablesButtonVisibleInSelections);
                }
            }
        }

        /// <summary>
        /// Gets the VariablesButtonVisibleInSelections.
        /// </summary>
        public bool VariablesButtonVisibleInSelections
        {
            // The button shows only when editing is allowed and editable variables exist. Both
            // setters therefore also raise this property.
            get { return CanEditVariables && HasRuntimeEditableVariables; }
        }

        private bool isLandscape;
        /// <summary>
        /// Gets or sets the IsLandscape.
        /// </summary>
        public bool IsLandscape
        {
            get { return isLandscape; }
            set
            {
                if (isLandscape != value)
                {
                    isLandscape = value;
                    RaisePropertyChanged(() => IsLandscape);
                }
            }
        }

        /// <summary>
        /// Gets the Selections.
        /// </summary>
        public ObservableCollection<SelectionViewModel> Selections { get; } = new ObservableCollection<SelectionViewModel>();


        /// <summary>
        /// Gets or sets the MemberFilter.
        /// </summary>
        public Func<Member, bool> MemberFilter { get; set; }

        /// <summary>
        /// Gets or sets the AddSelectionToColumns.
        /// </summary>
        public Action<Dimension> AddSelectionToColumns { get; set; }

        /// <summary>
        /// True if connection selections with several active members show a warning and false otherwise.
        /// </summary>
        public bool ShowConnectionSelectionWarning { get; set; }

        /// <summary>
        /// Whether multiple database connections are allowed.
        /// </summary>
        private bool multipleDatabaseConnectionsAllowed;


        /// <summary>
        /// Initializes a new instance of the <see cref="SelectionsViewModel"/> class with the specified
        /// report.
        /// </summary>
        /// <param name="report">
        /// The report.
        /// </param>
        /// <param name="canRemoveAllSelections">
        /// Whether all selections can be removed.
        /// </param>
        public SelectionsViewModel(OlapReport report, bool canRemoveAllSelections = true, bool canHideSelections = false)
        {
            Contract.RequiresNotNull(report, "report");

            Report = report;
            this.canRemoveAllSelections = canRemoveAllSelections;

            RemoveSelectionCommand = new RelayCommand(
                "Remove Selection",
                new SelectionsClaimTypes().CanRemoveSelection,
                (p) => RemoveSelection(p),
                (p) => CanRemoveSelection(p)
                );

            AddSelectionToColumnsCommand = new RelayCommand(
                "Add Selection to Columns",
                new ColumnClaimTypes().AddColumn,
                (p) => InvokeAddSelectionToColumns(p),
                p => CanAddSelectionToColumns(p)
                );

            ViewFieldHelpCommand = new RelayCommand(
                "View Field Help",
                new ClaimTypes().Unsecured,
                (p) => ViewFieldHelp(p),
                p => CanViewFieldHelp(p)
                );

            if (canHideSelections)
            {
                HideSelectionCommand = new RelayCommand(
                    "Hide Selection",
                    new SelectionsClaimTypes().CanHideSelection,
                    p => HideSelection(p),
                    p => CanHideSelection(p)
                    );
            }

            // The licence check runs once at construction, so a licence change is seen only by a
            // new view model.
            var licencedFeatureChecker = IocContainer.Instance.Get<ILicencedFeatureChecker>();
            var userId = AuthenticationHelper.GetUserId(report.SecurityInfo.ClaimsPrincipal);
            multipleDatabaseConnectionsAllowed = licencedFeatureChecker.CheckLicencedFeatureAssigned(LicencedFeature.MultipleDatabaseProfiles, userId.ToString());
        }

        /// <summary>
        /// Notifies the last selection editor that has focus that its selection has changed and that it
        /// should be committed.
        /// </summary>
        public void CommitChangedSelections()
        {
            // find the selection control that is focused; there should be one or zero
            var selVm = Selections.OfType<TextBoxSelectionViewModel>().FirstOrDefault(s => s.IsFocused);
            if (selVm != null)
            {
                // A pending edit is parsed here at once, as when the box loses focus. The debounced
                // parse runs on this (the UI) thread, so waiting for it would only block it.
                if (!selVm.ExpressionParsed)
                {
                    selVm.FinishedEditingExpression();
                }

                selVm.NotifySelectionChanged();
            }
        }

        /// <summary>
        /// Transfers the view model values from the specified report selections.
        /// </summary>
        /// <param name="selections">The selections.</param>
        public void SetSelections(IEnumerable<ISelection> selections)
        {
            // remove event handlers from existing selections
            foreach (var selection in Selections)
            {
                // Handlers are detached before the collection is cleared, so discarded view models
                // do not keep raising events into this collection.
                selection.SelectionChanged -= OnSelectionChanged;
            }

            // remove existing selection UserControls
            Selections.Clear();

            // The report's available dimensions are read once, when the first view model takes them.
            IEnumerable<Dimension> availableDimensions = null;

            // add a selection UserControl for each selection
            foreach (var selection in selections)
            {
                // One bad selection is logged and skipped, so the remaining selections still get
                // view models.
                try
                {
                    // The control type is taken from the first variable dimension in the
                    // selection. Selections with no variable dimension use the default control
                    // type.
                    var controlType = ControlType.Default;

                    var variableDim = selection.Dimensions.OfType<VariableDimension>().FirstOrDefault();
                    if (variableDim != null)
                    {
                        controlType = variableDim.ControlType;
                    }

                    // get the selection viewmodel
                    var vm = SelectionViewModel.Create(selection, Report, controlType, MemberFilter);
                    // A null view model means the control type is unsupported. The selection is
                    // logged and skipped rather than failing the whole list.
                    if (vm == null)
                    {
                        IocContainer.Instance.Get<IOldLogger>().Warn<SelectionsViewModel>(string.Format("Could not create view model for selection '{0}' with control type '{1}'.", selection.DimensionNames.JoinNonNullOrWhitespace(", "), controlType), null);
                        continue;
                    }

                    // Every selection shares the collection's command instances.
                    // HideSelectionCommand is null unless canHideSelections was passed to the
                    // constructor.
                    vm.RemoveSelectionCommand = RemoveSelectionCommand;
                    vm.HideSelectionCommand = HideSelectionCommand;
                    vm.AddSelectionToColumnsCommand = AddSelectionToColumnsCommand;
                    vm.ViewFieldHelpCommand = ViewFieldHelpCommand;
                    vm.UpdateAvailableDimensions(availableDimensions ??= Report.AvailableDimensions());

                    vm.SelectionChanged += OnSelectionChanged;

                    if (ShowConnectionSelectionWarning)
                    { 
                        // The warning function is attached only when
                        // ShowConnectionSelectionWarning is set before SetSelections runs.
                        // Changing that flag later does not affect existing view models.
                        vm.WatermarkTextFunc = ConnectionSelectionWarning;
                    }

                    // Validation runs before the view model is added, so the collection never
                    // shows an unvalidated selection.
                    vm.Validate();

                    // add it to the collection
                    Selections.Add(vm);
                }
                catch (InvalidOperationException)
                {
                    // This problem of a selection being on a different cube than the report
                    // cube can occur when changing a report's cube.
                    IocContainer.Instance.Get<IOldLogger>().Warn<SelectionsViewModel>(string.Format("Cannot find dimension for selection '{0}'.", selection.DimensionNames), null);
                    continue;
                }
            }

            // This runs after all selections are added, because variable visibility depends on the
            // full set.
            UpdateVariableSelectionVisibility();
        }

        /// <summary>
        /// IDropTarget.DragOver implementation. Determines if OnDrop will be true or false.
        /// </summary>
        /// <param name="dropInfo">
        /// The drop info.
        /// </param>
        public void DragOver(IDropInfo dropInfo)
        {
            DragDropHelper.DragOver<SelectionsViewModel>(() =>
            {
                // With no DragInfo, or when order changes are disallowed, every drop is refused.
                if (CanModifySelectionOrder && dropInfo.DragInfo != null)
                {
                    if (dropInfo.DragInfo.VisualSource is FrameworkElement sourceFElement && sourceFElement.DataContext is SelectionViewModel)
                    {
                        // Dropping an item onto itself is refused.
                        if (dropInfo.DragInfo.VisualSourceItem == dropInfo.TargetItem)
                        {
                            dropInfo.Effects = DragDropEffects.None;
                        }
                        else
                        {
                            dropInfo.Effects = DragDropEffects.Move;
                            dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                        }
                    }
                    else
                    {
                        object viewModel = null;
                        if (dropInfo.DragInfo.VisualSourceItem is FrameworkElement viElement)
                        {
                            viewModel = viElement.DataContext;
                        }

                        // A dragged dimension may come either as a DimensionViewModel or wrapped
                        // in a DimensionListItem. Anything else is refused.
                        if (!(viewModel is DimensionViewModel dimensionVm))
                        {
                            dimensionVm = (viewModel as DimensionListItem)?.Dimension;
                        }

                        if (dimensionVm == null)
                        {
                            dropInfo.Effects = DragDropEffects.None;
                            return;
                        }

                        // A dimension that already has a single dimension selection cannot be
                        // added a second time.
                        if (Selections.OfType<SingleDimensionSelectionViewModel>().Any(s => s.Dimension == dimensionVm.Dimension))
                        {
                            dropInfo.Effects = DragDropEffects.None;
                        }
                        else
                        {
                            dropInfo.Effects = DragDropEffects.Copy;
                            dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                        }
                    }
                }
                else
                {
                    dropInfo.Effects = DragDropEffects.None;
                }
            });
        }

        /// <summary>
        /// IDropTarget.Drop implementation. Executes reordering if CanModifySelectionOrder is true and
        /// flags DropOwnershipTransfer.
        /// </summary>
        /// <param name="dropInfo">
        /// The drop info.
        /// </param>
        public void Drop(IDropInfo dropInfo)
        {
            try
            {
                bool dropResult = false;

                if (dropInfo.DragInfo.VisualSource is FrameworkElement sourceFElement && sourceFElement.DataContext is SelectionViewModel sourceSelection)
                {
                    if (dropInfo.DragInfo.VisualSourceItem != dropInfo.TargetItem)
                    {
                        var dragDropInfo = new DragDropInfo<SelectionViewModel>(sourceSelection, this.Selections, dropInfo);
                        // The dragged item is taken out before DropItem computes the insert
                        // position, so a dragged item never ends up in the collection twice.
                        this.Selections.Remove(sourceSelection);
                        dropResult = DragDropHelper.DropItem(dragDropInfo);
                    }
                }
                else
                {
                    object viewModel = null;
                    if (dropInfo.DragInfo.VisualSourceItem is FrameworkElement viElement)
                    {
                        viewModel = viElement.DataContext;
                    }

                    if (!(viewModel is DimensionViewModel dimensionVm))
                    {
                        dimensionVm = (viewModel as DimensionListItem)?.Dimension;
                    }

                    if (dimensionVm != null)
                    {
                        // when dragging, the default selection is used to create the new selection UI
                        var newSelectionVm = SelectionViewModel.Create(Report.Selections.DefaultSelection(dimensionVm.Dimension), Report, dimensionVm.Dimension.ControlType, MemberFilter);

                        // set the command handlers
                        newSelectionVm.RemoveSelectionCommand = RemoveSelectionCommand;
                        newSelectionVm.HideSelectionCommand = HideSelectionCommand;
                        newSelectionVm.AddSelectionToColumnsCommand = AddSelectionToColumnsCommand;
                        newSelectionVm.ViewFieldHelpCommand = ViewFieldHelpCommand;
                        newSelectionVm.UpdateAvailableDimensions(Report.AvailableDimensions());

                        dropResult = DragDropHelper.DropItem(new DragDropInfo<SelectionViewModel>(newSelectionVm, Selections, dropInfo));
                        // SelectionChanged is subscribed after DropItem, so it is subscribed even
                        // if the drop reported false.
                        newSelectionVm.SelectionChanged += OnSelectionChanged;
                        if (ShowConnectionSelectionWarning) 
                        { 
                            newSelectionVm.WatermarkTextFunc = ConnectionSelectionWarning;
                        }
                    }
                }

                // SelectionsReordered is raised both for reordering and for adding a dragged
                // dimension, but only when DropItem reports success.
                if (dropResult)
                {
                    SelectionsReordered?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                IocContainer.Instance.Get<IOldLogger>().Error<SelectionsViewModel>("An unexpected error occurred while dropping a selection.", ex);
            }
        }

        /// <summary>
        /// Occurs when any of the Selections' selections change.
        /// </summary>
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        /// <summary>
        /// This method handles the SelectionChanged event and bubbles it up to the parent view.
        /// </summary>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectionChanged?.Invoke(sender, e);

            // selecting a connection can potentially show a warning for other connection selections
            if (e.Selection.Dimensions.OfType<ConnectionDimension>().Any())
            {
                Selections.ForEach(s => s.Validate());
            }

            UpdateVariableSelectionVisibility();
        }

        /// <summary>
        /// Occurs when a Selection is removed from the collection and a SelectionChanged event needs to be
        /// fired.
        /// </summary>
        public event EventHandler<SelectionChangedEventArgs> SelectionRemoved;

        /// <summary>
        /// Occurs when the selections have been reordered.
        /// </summary>
        public event EventHandler<EventArgs> SelectionsReordered;

        /// <summary>
        /// Updates the visibility for the Variable Selections if they needs attention.
        /// Call this method after doing some operations on the selections collection.
        /// </summary>
        public void UpdateVariableSelectionVisibility()
        {
            UpdateAsOfDateSelectionVisibility();
            UpdateRelatedMemberSelectionVisibility();
            // Raising Selections makes bindings re-read the collection after visibility changes.
            RaisePropertyChanged(() => Selections);
        }

        /// <summary>
        /// Update the related member variable selection visibility
        /// </summary>
        private void UpdateRelatedMemberSelectionVisibility()
        {
            var relatedMemVariableVisibilityMap = RelatedMemberVariableSelection
                .GetRelatedMemberVariableSelectionVisibility(Selections.Select(x => x.Selection), Report);

            foreach (var relatedMemVisibility in relatedMemVariableVisibilityMap)
            {
                // Single throws unless exactly one view model matches each map entry. A map entry
                // for a selection that has no view model would therefore throw.
                Selections.Single(x => x.Selection.Equals(relatedMemVisibility.Item1)).Visible = relatedMemVisibility.Item2;
            }
        }

        /// <summary>
        /// Updates the visibility of the as of date selection.
        /// Call this method after doing some operations on the selections collection.
        /// </summary>
        private void UpdateAsOfDateSelectionVisibility()
        {
            var asOfDateSelection = Selections.OfType<AsOfDateVariableSelectionViewModel>().FirstOrDefault();

            if (asOfDateSelection != null)
            {
                var selections = Selections.Select(s => s.Selection);
                // Only the first as-of-date view model is updated; any further ones keep their
                // visibility.
                asOfDateSelection.Visible = AsOfDateVariableSelection.ShowAsOfDateSelection(selections, Report.PluginManager);
            }
        }

        public void RefreshSelectionsDisplay()
        {
            var asOfDateSelection = Selections.OfType<AsOfDateVariableSelectionViewModel>().FirstOrDefault();

            if (asOfDateSelection != null)
            {
                asOfDateSelection.Refresh();
            }
        }

        /// <summary>
        /// Determines whether a SelectionViewModel can be hidden.
        /// </summary>
        /// <param name="parameter">The SelectionViewModel to hide in the form of an object.</param>
        private bool CanHideSelection(object parameter)
        {
            // Variable selections can never be hidden.
            return parameter != null && !(parameter is VariableSelectionViewModel);
        }

        /// <summary>
        /// Determines whether a SelectionViewModel can be removed.
        /// </summary>
        /// <param name="parameter">The SelectionViewModel to remove in the form of an object.</param>
        private bool CanRemoveSelection(object parameter)
        {
            // Connection and measures text-box selections can be removed only when
            // canRemoveAllSelections is true. Every other selection kind can be removed whenever
            // the order is modifiable.
            return parameter != null && CanModifySelectionOrder && (!(parameter is TextBoxSelectionViewModel textSel)
                                                                    || !(textSel.Dimension is ConnectionDimension || textSel.Dimension is MeasuresDimension)
                                                                    || canRemoveAllSelections);
        }

        /// <summary>
        /// Hides the specified SelectionViewModel.
        /// </summary>
        /// <param name="parameter">The SelectionViewModel to hide in the form of an object.</param>
        private void HideSelection(object parameter)
        {
            SelectionViewModel vm = (SelectionViewModel)parameter;
            vm.Visible = false;
            // Hiding is written back to the report's selections, so the hidden state persists
            // beyond this view model.
            Report.Selections.SetSelection(vm.Selection);
        }

        /// <summary>
        /// Removes the specified SelectionViewModel.
        /// </summary>
        /// <param name="parameter">The SelectionViewModel to remove in the form of an object.</param>
        private void RemoveSelection(object parameter)
        {
            if (CanModifySelectionOrder)
            {
                SelectionViewModel vm = (SelectionViewModel)parameter;

                bool fireChangeEvent = true;

                // if the selection is a single dimension selection, only clear it if it doesn't have
                // any members
                // this makes removing unexpanded measures not clear the selections (which would
                // clear measures)
                if ((vm.Selection as SingleDimensionSelection) is SingleDimensionSelection dimSelection
                    && dimSelection.SelectedMembers.Count() == 0)
                {
                    fireChangeEvent = false;
                }

                // The selection is cleared before the event args are built, so handlers receive
                // the now-empty selection.
                vm.Selection.Clear();
                Selections.Remove(vm);

                // notify of the selection changes
                var eventArgs = new SelectionChangedEventArgs
                {
                    Selection = vm.Selection
                };

                if (fireChangeEvent)
                {
                    SelectionChanged?.Invoke(this, eventArgs);
                }

                SelectionRemoved?.Invoke(this, eventArgs);
            }

            // Visibility is recomputed even when CanModifySelectionOrder is false and nothing was
            // removed.
            UpdateVariableSelectionVisibility();
        }

        /// <summary>
        /// Determines whether a Selection can be added a column.
        /// </summary>
        /// <param name="parameter">The SelectionViewModel to add selection to column in the form of an object.</param>
        private bool CanAddSelectionToColumns(object parameter)
        {
            bool result = AddSelectionToColumns != null && parameter != null && parameter is SingleDimensionSelectionViewModel;

            if (result)
            {
                // only allow measures and dimensions
                Dimension dim = ((SelectionViewModel)parameter).Selection.Dimensions.FirstOrDefault();
                // A dimension already on the across or down axis, or any variable dimension,
                // cannot be added to columns. A null first dimension passes this check, but
                // InvokeAddSelectionToColumns then does nothing.
                result = !(dim is VariableDimension) && !Report.AcrossAxis.Dimensions.Contains(dim) && !Report.DownAxis.Dimensions.Contains(dim);
            }

            return result;
        }

        /// <summary>
        /// Calls the AddSelectionToColumns Action delegate with the Dimension of the specified
        /// SelectionViewModel.
        /// </summary>
        /// <param name="parameter">The SelectionViewModel in the form of an object.</param>
        private void InvokeAddSelectionToColumns(object parameter)
        {
            Dimension dimension = ((SelectionViewModel)parameter).Selection.Dimensions.FirstOrDefault();
            // A selection with no dimensions is ignored rather than passed to the delegate.
            if (dimension != null)
            {
                AddSelectionToColumns(dimension);
            }
        }

        /// <summary>
        /// Determines whether the ViewFieldHelpCommand can be executed.
        /// </summary>
        private bool CanViewFieldHelp(object parameter)
        {
            // Field help is never offered in the FastQuery application.
            return parameter is SingleDimensionSelectionViewModel
                && QuasaRia.Core.CommonInterfaces.Application.ApplicationInfo.Instance.ApplicationCode != QuasaRia.Core.Applications.QuasaRiaApplication.FastQuery;
        }

        /// <summary>
        /// Views the field help for the specified dimension in the OlapView's report.
        /// </summary>
        /// <param name="parameter">The SelectionViewModel in the form of an object.</param>
        private void ViewFieldHelp(object parameter)
        {
            SingleDimensionSelectionViewModel svm = parameter as SingleDimensionSelectionViewModel;
            if (svm != null)
            {
                try
                {
                    var dataDictionary = IocContainer.Instance.Get<DataDictionaryView>();
                    dataDictionary.ViewModel.SetDimension(svm.Dimension, Report.Schema, Report.CubeUniqueName);

                    IocContainer.Instance.Get<UIFactory>().ShowModalView(dataDictionary, "Field Help");
                }
                catch (Exception ex)
                {
                    // A failure to open the help dialog is logged and shown to the user instead of
                    // propagating to the command.
                    IocContainer.Instance.Get<IOldLogger>().Error<Views.Generic.Dimensions.DimensionTreeView>(ex.Message, ex);
                    IocContainer.Instance.Get<UIFactory>().ShowErrorDialog(ex);
                }
            }
        }

        private string ConnectionSelectionWarning(SelectionViewModel selectionVm)
        {
            var singleSelection = selectionVm.Selection as SingleDimensionSelection;
            if (singleSelection != null)
            {
                var connectionDimension = singleSelection.Dimension as ConnectionDimension;
                if (connectionDimension != null
                && connectionDimension.ActiveMembers(singleSelection).Count() > 1)
                {
                    // With the multiple database profiles licence, several connections are used
                    // together. Without it, the user is asked to pick one.
                    if (multipleDatabaseConnectionsAllowed)
                    {
                        return $"\u26a0 Using All {singleSelection.Dimension.Caption.Pluralize(inputIsKnownToBeSingular: false)}";
                    }

                    return $"\u26a0 Select a {singleSelection.Dimension.Caption.Singularize(inputIsKnownToBePlural: false)}";
                }
            }

            // An empty string means no watermark warning.
            return string.Empty;
        }


        public void Dispose()
        {
            // Only the selection handlers are detached. Handlers on this class's own events are
            // left to their subscribers.
            if (Selections?.Any() == true)
            {
                foreach (var selection in Selections)
                {
                    selection.SelectionChanged -= OnSelectionChanged;
                }
            }
        }
    }
}
