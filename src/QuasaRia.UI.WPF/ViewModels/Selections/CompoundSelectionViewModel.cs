/*
 * Edits one CompoundSelection, a group that combines child selections with an Operation and can be
 * negated, and shows each child through its own SelectionViewModel. Every structural change
 * updates the model first, then RebuildSelections discards all child view models and recreates
 * them from CompoundSelection.Selections, rewiring events and the shared remove command. Child
 * change events are passed on through NotifySelectionChanged. Validation, validation errors and
 * available dimensions are delegated to the children. New children come from a modal dimension
 * picker, an empty nested group, or a copy of a child made by SelectionCopier.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Controls;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.DimensionSecurity;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Validation;
using QuasaRia.UI.WPF.Dialogs;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.Helpers.Selections;
using QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionBasicView;
using QuasaRia.UI.WPF.Views.Generic.Dimensions;
using QuasaRia.UI.WPF.Views.Selections;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace QuasaRia.UI.WPF.ViewModels.Selections
{
    public partial class CompoundSelectionViewModel : SelectionViewModel
    {
        /// <summary>
        /// Passed to SelectionViewModel.Create and SelectionCopier for every child.
        /// </summary>
        private readonly OlapReport report;
        /// <summary>
        /// Unassigned until UpdateAvailableDimensions is called, so children built by the
        /// constructor's RebuildSelections receive null; later values serve both new children and
        /// the dimension picker.
        /// </summary>
        private IEnumerable<Dimension> availableDimensions;

        public RelayCommand OpenDimensionSelectionCommand { get; private set; }

        public RelayCommand AddCompoundSelectionCommand { get; private set; }

        public RelayCommand CloneCompoundSelectionCommand { get; private set; }

        public RelayCommand InvertCompoundSelection { get; private set; }

        public SqlOperation Operation
        {
            get { return CompoundSelection.Operation; }
            set
            {
                if (CompoundSelection.Operation != value)
                {
                    CompoundSelection.Operation = value;
                    RaisePropertyChanged(() => Operation);
                    NotifySelectionChanged();
                }
            }
        }

        public Boolean Negate
        {
            get { return Selection.Negate; }
            set
            {
                if (Selection.Negate != value)
                {
                    Selection.Negate = value;
                    RaisePropertyChanged(() => Negate);
                    NotifySelectionChanged();
                }
            }
        }

        public ObservableCollection<SelectionViewModel> Selections { get; private set; }

        public Boolean HasSelections => Selections.Any();

        public Boolean IsRoot { get; set; }

        public Boolean CanAddSingleDimensionSelections { get; set; } = true;

        /// <summary>
        /// Casts the base Selection, which the constructor sets to the CompoundSelection passed in.
        /// </summary>
        private CompoundSelection CompoundSelection => (CompoundSelection)Selection;

        /// <summary>
        /// Recomputed from the children on each read; the setter ignores any value because the
        /// errors are always derived.
        /// </summary>
        public override IEnumerable<String> ValidationErrors
        {
            get => Selections.SelectMany(s => s.ValidationErrors);
            set { }
        }

        public override Boolean HasValidationErrors => Selections.Any(s => s.HasValidationErrors);

        public override String ValidationMessage
        {
            get
            {
                // Example: two children with errors A and B give A and B on separate lines, joined
                // with Environment.NewLine; with no child errors the message is null.
                if (HasValidationErrors) return ValidationErrors.JoinNonNullOrWhitespace(Environment.NewLine);
                return null;
            }
        }

        /// <summary>
        /// Private, yet handed to every child as its RemoveSelectionCommand, so a child's remove
        /// action runs here and expects the child view model as the parameter.
        /// </summary>
        private RelayCommand RemoveChildSelectionCommand { get; set; }

        public CompoundSelectionViewModel(OlapReport report, CompoundSelection compoundSelection)
        {
            this.report = report;
            base.Selection = compoundSelection;

            Selections = new ObservableCollection<SelectionViewModel>();

            //Create the Commands
            var claimType = new QuasaRia.Core.Security.ClaimTypes.ClaimTypes().Unsecured;
            OpenDimensionSelectionCommand = new RelayCommand("Add a Dimension Selection", claimType, x => OpenDimensionSelection());
            AddCompoundSelectionCommand = new RelayCommand("Add a New Group", claimType, x => AddCompoundSelection());
            CloneCompoundSelectionCommand = new RelayCommand("Duplicate Entire Group", claimType, x => CloneThisSelection());
            InvertCompoundSelection = new RelayCommand("Invert the Group", claimType, x => InverseThisSelection());
            // Created before RebuildSelections because the rebuild assigns this command to each
            // child; reversing the order would give children a null remove command.
            RemoveChildSelectionCommand = new RelayCommand("Remove Entire Group", claimType, p => RemoveChildSelection(p));
            RebuildSelections();
        }

        public override void Validate()
        {
            foreach (var selection in Selections)
            {
                selection.Validate();
            }
        }

        /// <summary>
        /// Stores the list for later children and the picker, then pushes it to the current
        /// children.
        /// </summary>
        public override void UpdateAvailableDimensions(IEnumerable<Dimension> dimensions)
        {
            availableDimensions = dimensions;

            foreach (var selection in Selections)
            {
                selection.UpdateAvailableDimensions(dimensions);
            }
        }

        private void RemoveChildSelection(object parameter)
        {
            Contract.RequiresNotNull(parameter, "parameter");
            // The cast throws if the parameter is not a SelectionViewModel; removal happens on the
            // model, and the view models are then rebuilt.
            var selection = (SelectionViewModel)parameter;

            RemoveSelection(selection.Selection);
        }

        private void OpenDimensionSelection()
        {
            var dimensionSelectionView = new DimensionBasicView();
            var model = DimensionBasicViewModel.Create(availableDimensions);
            dimensionSelectionView.DataContext = model;

            var uiFactory = IocContainer.Instance.Get<UIFactory>();
            var okPressed = uiFactory.ShowModalView(dimensionSelectionView, "Select a Dimension");

            // Cancelling, or pressing OK with no dimension chosen, adds nothing.
            if (okPressed)
            {
                if (model.SelectedDimension != null)
                {
                    var selection = new SingleDimensionSelection(model.SelectedDimension);
                    AddSelection(selection);
                }
            }
        }

        private void RebuildSelections()
        {
            // Handlers are detached before the old view models are dropped, so a discarded child
            // cannot keep raising events into this group.
            foreach (var selection in Selections)
            {
                selection.SelectionChanged -= OnChildSelectionChangedEvent;
                selection.CloneSelection -= OnChildSelectionCloneEvent;
            }

            Selections.Clear();

            foreach (var selection in CompoundSelection.Selections)
            {
                // Each new child gets ControlType.Desktop, the shared remove command, the current
                // dimensions and both event subscriptions before it is added.
                var selectionVM = SelectionViewModel.Create((Selection)selection, report, ControlType.Desktop);
                selectionVM.RemoveSelectionCommand = RemoveChildSelectionCommand;
                selectionVM.UpdateAvailableDimensions(availableDimensions);
                selectionVM.SelectionChanged += OnChildSelectionChangedEvent;
                selectionVM.CloneSelection += OnChildSelectionCloneEvent;

                Selections.Add(selectionVM);
            }

            RaisePropertyChanged(() => Selections);
            RaisePropertyChanged(() => HasSelections);
            // Every rebuild counts as a selection change, so adds and removes notify listeners
            // even though no child raised an event.
            NotifySelectionChanged();
        }

        private void OnChildSelectionCloneEvent(object sender, EventArgs e)
        {
            SelectionViewModel childSelectionViewModel = (SelectionViewModel)sender;

            var securityInfo = IocContainer.Instance.Get<ISecurityInfo>();
            // The copy is appended at the end of this group rather than next to the original, and
            // a rebuild follows.
            var copiedSelection = SelectionCopier.Copy(childSelectionViewModel.Selection, report, securityInfo);

            AddSelection((Selection)copiedSelection);
        }

        private void OnChildSelectionRemovedEvent(object sender, SelectionChangedEventArgs e)
        {
            var selection = (Selection)e.Selection;
            RemoveSelection(selection);
        }

        private void OnChildSelectionChangedEvent(object sender, SelectionChangedEventArgs e)
        {
            NotifySelectionChanged();
        }

        private void InverseThisSelection()
        {
            // Going through the Negate property rather than the model raises both the property
            // change and the selection notification.
            Negate = !Negate;
        }

        private void RemoveSelection(ISelection selection)
        {
            CompoundSelection.RemoveSelection(selection);
            RebuildSelections();
        }

        private void AddCompoundSelection()
        {
            var selection = new CompoundSelection();
            AddSelection(selection);
        }

        private void AddSelection(Selection selection)
        {
            CompoundSelection.AddSelection(selection);
            RebuildSelections();
        }
    }
}
