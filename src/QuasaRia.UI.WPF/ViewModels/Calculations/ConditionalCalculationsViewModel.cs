/*
 * Manages the list of conditional expressions on one calculated member. SetReport loads a clone of
 * each stored expression into its own condition view model, along with a filter selections view
 * model. The user can then add, select, delete and search or replace conditions, and Validate and
 * Save write the results back. Save replaces the member's ConditionalCalculations with the
 * expressions of the current view models, in list order. The deleteInProgress flag links
 * DeleteCondition and the SelectedExpression setter, so that moving the selection after a removal
 * skips commit-and-validate.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Security.ClaimTypes.ReportDesign.Calculations;
using QuasaRia.Core.Validation;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.Helpers.FindReplace;
using QuasaRia.UI.WPF.Helpers.Selections;
using QuasaRia.UI.WPF.ViewModels.Generic.Dimensions;
using QuasaRia.UI.WPF.ViewModels.Selections;
using QuasaRia.UI.WPF.ViewModels.FindReplace;
using QuasaRia.UI.WPF.Views.FindReplace;
using QuasaRia.UI.WPF.Views.Generic.Dimensions;
using QuasaRia.UI.WPF.Views.Progress;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Reports.Calculations;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Olap.Elements.Dimensions;

namespace QuasaRia.UI.WPF.ViewModels.Calculations
{
    public class ConditionalCalculationsViewModel : CalculationsBaseViewModel
    {
        /// <summary>
        /// The member being edited; SetReport reads its stored conditions and Save overwrites them.
        /// </summary>
        private CalculatedMemberViewModel calculatedMemberViewModel;
        /// <summary>
        /// True only while DeleteCondition runs, so the setter does not commit or validate a
        /// condition that is being removed.
        /// </summary>
        private bool deleteInProgress;

        public override CalculationBuilderViewModel SelectedExpression
        {
            get => selectedExpression;
            set
            {
                if (selectedExpression != value)
                {
                    var canChange = true;
                    // The condition being left is committed and validated first, so the user
                    // cannot move away from an invalid condition. During a delete this check is
                    // skipped, so a removed invalid condition cannot block the new selection.
                    if (selectedExpression != null && !deleteInProgress)
                    {
                        selectedExpression.CommitChanges();

                        if (selectedExpression.HasValidationErrors)
                        {
                            canChange = false;
                            IocContainer.Instance.Get<UIFactory>().ShowMessageBox("Please fix the validation errors before moving to a different condition.", "Validation Error", MessageBoxButton.OK,
                                MessageBoxImage.Warning);
                        }
                    }

                    // When the change is refused, the old value stays but change notifications are
                    // still raised below, so bound controls snap back to the condition that was
                    // kept.
                    if (canChange) selectedExpression = value;

                    // Flags the condition for the duration of the notifications and clears it
                    // right after, marking UI updates caused by a selection change.
                    if (selectedExpression != null) selectedExpression.SelectedCalcChangeUIUpdating = true;

                    RaisePropertyChanged(() => SelectedExpression);
                    RaisePropertyChanged(() => HasSelectedExpression);

                    if (selectedExpression != null) selectedExpression.SelectedCalcChangeUIUpdating = false;
                }
                // Runs outside the inequality check, so the dimension and member list is shown or
                // hidden to match the current selection on every set.
                dimensionAndMemberListViewModel.Visible = selectedExpression != null;
            }
        }

        /// <summary>
        /// Both funcs are not evaluated here; they are passed on to every condition view model this
        /// class creates. Each command is tied to an add or delete calculation claim type.
        /// </summary>
        public ConditionalCalculationsViewModel(CalculatedMemberViewModel calculatedMemberViewModel, Func<IEnumerable<CalculatedMember>> allCalculationsFunc,
            Func<IEnumerable<Member>> exclusionsFunc)
        {
            var claimTypes = new CalculationClaimTypes();

            DeleteCommand = new RelayCommand("Delete Condition", claimTypes.DeleteCalculation, p => DeleteCondition(p));
            DeleteCalcsCommand = new RelayCommand("Delete Conditions", claimTypes.DeleteCalculation, p => DeleteConditions(p));
            AddCommand = new RelayCommand("Add Condition", claimTypes.AddCalculation, p => AddNewCondition());
            this.calculatedMemberViewModel = calculatedMemberViewModel;
            this.allCalculationsFunc = allCalculationsFunc;
            this.exclusionsFunc = exclusionsFunc;
        }

        public void SetReport(OlapReport report, ProgressDialog progressDialog)
        {
            base.SetReport(report);

            var calculatedMember = calculatedMemberViewModel.CalculatedMember;

            // Must be called before Save or Validate have anything to work on; each stored
            // expression becomes one entry in Expressions, in stored order.
            List<ConditionalExpression> conditionalExpressions = calculatedMember.ConditionalCalculations;
            var calcCount = conditionalExpressions.Count;
            var processedCalc = 0;

            foreach (var defaultExpression in conditionalExpressions)
            {
                // Edits go to a clone, so the stored member is unchanged until Save copies the
                // clones back.
                var e = (ConditionalExpression)defaultExpression.Clone();

                // Names are zero-based while the percentage uses the next count. With 4 conditions
                // the first shows "Condition 0" at 25% and the last "Condition 3" at 100%. The
                // loop body only runs when calcCount is at least one, so the division never sees
                // zero.
                var conditionName = $"Condition {processedCalc}";
                var progressPercent = (processedCalc + 1) * 100 / calcCount;
                progressDialog.DisplayProgressPercentage(progressPercent, $"Loading {conditionName} ...");

                var viewModelCalculatedMember = new CalculatedMember
                {
                    Caption = conditionName,
                    CodeValue = new Core.Data.Variant(conditionName),
                    Dimension = calculatedMember.Dimension,
                    DefaultExpression = e,
                    UniqueName = calculatedMember.UniqueName
                };

                processedCalc++;

                var conditionalCalculationViewModel = new ConditionalCalculationViewModel(report, viewModelCalculatedMember, calculatedMemberViewModel, this,
                    subtotalsViewModel, false, allCalculationsFunc, exclusionsFunc);

                var filterSelectionsViewModel = new SelectionsViewModel(report, true, false) { CanEditVariables = false };
                filterSelectionsViewModel.SelectorWidth = SelectionsViewModel.DefaultSelectorWidth;
                filterSelectionsViewModel.SetSelections(e.Conditions);

                // Removing a selection in the UI also removes it from the clone's Conditions,
                // which Save later writes back.
                filterSelectionsViewModel.SelectionRemoved += (sender, args) => e.Conditions.Remove(args.Selection);

                conditionalCalculationViewModel.FilterSelectionsViewModel = filterSelectionsViewModel;

                this.Expressions.Add(conditionalCalculationViewModel);
            }
        }

        /// <summary>
        /// Builds a new list rather than editing the old one. For loaded conditions each entry is
        /// the clone made in SetReport; for added ones it is the new member's own expression.
        /// </summary>
        public void Save()
        {
            var calculatedMember = calculatedMemberViewModel.CalculatedMember;

            calculatedMember.ConditionalCalculations = new List<ConditionalExpression>();

            foreach (var e in Expressions)
            {
                calculatedMember.ConditionalCalculations.Add(e.CalculatedMember.DefaultExpression);
            }
        }

        public IEnumerable<ValidationMessage> Validate()
        {
            // Pending edits in the selected condition are committed first so they are part of this
            // validation.
            selectedExpression?.CommitChanges();

            var validationMessages = new List<ValidationMessage>();

            foreach (var exp in Expressions)
            {
                exp.Validate();

                // Collects messages only from conditions with errors; an empty result means every
                // condition passed.
                if (exp.HasValidationErrors) validationMessages.AddRange(((ConditionalCalculationViewModel)exp).ValidationMessages);
            }

            return validationMessages.AsEnumerable();
        }


        /// <summary>
        /// Has two paths. With a condition selected, the new one copies that condition's expression
        /// text and clones of its selections, but only if the selected condition validates cleanly.
        /// With none selected, a modal dimension picker supplies a single-dimension selection. In
        /// both paths nothing is added when calcVm stays null.
        /// </summary>
        private void AddNewCondition()
        {
            try
            {
                ConditionalCalculationViewModel calcVm = null;
                var filterSelectionsViewModel = new SelectionsViewModel(report, true, false) { CanEditVariables = false };
                filterSelectionsViewModel.SelectorWidth = SelectionsViewModel.DefaultSelectorWidth;
                var selections = new List<ISelection>();

                if (HasSelectedExpression)
                {
                    SelectedExpression.Validate();

                    if (string.IsNullOrWhiteSpace(SelectedExpression.ValidationMessage))
                    {
                        var calc = new CalculatedMember
                        {
                            UniqueName = "Conditional",
                            Caption = "Conditional",
                        };
                        calc.DefaultExpression.Expression = SelectedExpression.CalculatedMember.DefaultExpression.Expression;
                        // Each selection is cloned, so edits to the new condition's filters do not
                        // change the selected condition's filters.
                        selections.AddRange(((ConditionalCalculationViewModel)SelectedExpression).Condition.Select(s => (ISelection)((ICloneable)s).Clone()));
                        filterSelectionsViewModel.SetSelections(selections);
                        calcVm = new ConditionalCalculationViewModel(report, calc, calculatedMemberViewModel, this, subtotalsViewModel, false, allCalculationsFunc, exclusionsFunc);
                    }
                    else
                    {
                        IocContainer.Instance.Get<UIFactory>().ShowMessageBox("Please fix the validation errors before adding a new condition.", "Validation Error", MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                    }
                }
                else
                {
                    var availableDimension = DimensionAndMemberListViewCalculationModel.GetDimensionListForConditions(report);
                    var view = IocContainer.Instance.Get<DimensionTreeView>();
                    view.MinHeight = 500;
                    view.MinWidth = 300;
                    view.AvailableDimensions = new ObservableCollection<Generic.Dimensions.DimensionTreeView.DimensionViewModel>(availableDimension.Select(d => Generic.Dimensions.DimensionTreeView.DimensionViewModel.Create(d, false, null)));
                    view.CuratedDimensions = new ObservableCollection<Generic.Dimensions.DimensionTreeView.DimensionViewModel>(availableDimension.Select(d => Generic.Dimensions.DimensionTreeView.DimensionViewModel.Create(d, false, null)));
                    // Used by the modal dialog to block confirmation until a dimension is chosen.
                    QuasaRiaViewModel.ValidateDelegate builder = () =>
                    {
                        var validation = new List<ValidationMessage>();

                        if (view.SelectedDimension == null)
                        {
                            validation.Add(new ValidationMessage
                            {
                                Level = ValidationLevel.Error,
                                Message = "Please select a dimension."
                            });
                        }

                        return validation;
                    };

                    // Only a confirmed dialog creates a condition; a cancelled one leaves calcVm
                    // null and the list unchanged.
                    if (IocContainer.Instance.Get<UIFactory>().ShowModalView(view, "Select Field For Condition", builder, null, ResizeMode.CanResize, false))
                    {
                        var selection = new SingleDimensionSelection(view.SelectedDimension.Dimension);
                        selections.Add(selection);
                        filterSelectionsViewModel.SetSelections(selections);

                        var calc = new CalculatedMember
                        {
                            UniqueName = "Conditional",
                            Caption = "Conditional",
                        };

                        calcVm = new ConditionalCalculationViewModel(report, calc, calculatedMemberViewModel, this, subtotalsViewModel, false, allCalculationsFunc, exclusionsFunc);
                    }
                }

                if (calcVm != null)
                {
                    this.Expressions.Add(calcVm);
                    calcVm.FilterSelectionsViewModel = filterSelectionsViewModel;

                    // Keeps the local selections list in step with removals made in the UI.
                    filterSelectionsViewModel.SelectionRemoved += (sender, args) => selections.Remove(args.Selection);

                    // Goes through the setter, which may refuse the change if the current
                    // condition has errors after commit; the new condition then stays in the list
                    // but is not selected.
                    this.SelectedExpression = calcVm;
                }
            }
            catch (Exception ex)
            {
                // Any failure while building the condition is logged and shown in an error dialog
                // rather than propagated to the command.
                IocContainer.Instance.Get<IOldLogger>().Error<ConditionalCalculationsViewModel>(ex.Message, ex);
                IocContainer.Instance.Get<UIFactory>().ShowErrorDialog(ex, null);
            }
        }

        private void DeleteConditions(object parameter)
        {
            // Anything other than a non-empty ObservableCollection of builder view models is
            // ignored without a prompt.
            var conditionViewModels = parameter as ObservableCollection<CalculationBuilderViewModel>;

            if (conditionViewModels != null && conditionViewModels.Any())
            {
                var dr = IocContainer.Instance.Get<UIFactory>().ShowMessageBox("Are you sure you want to delete the selected conditions? This cannot be undone.", "Confirm Delete", MessageBoxButton.OKCancel, MessageBoxImage.Question);

                if (dr == MessageBoxResult.OK)
                {
                    // Iterates a snapshot so the passed collection can change during the deletions
                    // without breaking the enumeration.
                    conditionViewModels.ToList().ForEach(c => this.DeleteCondition(c));
                }
            }
        }

        /// <summary>
        /// Removes one condition and selects its previous neighbour. Removing index 2 from [A, B,
        /// C, D] selects B. Removing index 0 selects the new first item, or null if the list is now
        /// empty.
        /// </summary>
        private void DeleteCondition(object p)
        {
            try
            {
                deleteInProgress = true;

                // The cast throws for other types; the finally block still clears the flag.
                var conditionCalcViewModel = (ConditionalCalculationViewModel)p;

                var index = this.Expressions.IndexOf(conditionCalcViewModel);

                this.Expressions.Remove(conditionCalcViewModel);

                // If the item was not in the list, IndexOf gives -1, index becomes -2, and the
                // first remaining condition is selected.
                index -= 1;

                if (index >= 0)
                {
                    this.SelectedExpression = this.Expressions[index];
                }
                else
                {
                    this.SelectedExpression = this.Expressions.FirstOrDefault();
                }
            }
            finally
            {
                deleteInProgress = false;
            }
        }

        protected override void FindReplace()
        {
            var factory = IocContainer.Instance.Get<UIFactory>();

            // Navigating to a search hit selects that condition through the setter, so an invalid
            // current condition can stop the jump.
            Action<ISearchAndReplaceAction> navigator = delegate(ISearchAndReplaceAction obj) { this.SelectedExpression = (ConditionalCalculationViewModel)obj.ViewModel; };
            var view = new FindReplaceViewDialog();
            ISearchAndReplaceAction atStart = null;

            var searchables = new List<ISearchAndReplaceAction>();

            // Each condition contributes two entries in order: its expression search, then its
            // condition search.
            foreach (var cond in this.Expressions)
            {
                searchables.Add(new ExpressionSearch { ViewModel = (ConditionalCalculationViewModel)cond, ConditionalCalc = true});

                // The search starts at the selected condition's expression entry, or at the first
                // entry when nothing is selected.
                if (this.SelectedExpression == cond)
                    atStart = searchables.Last();

                searchables.Add(new ConditionSearch { Report = this.report, ViewModel = (ConditionalCalculationViewModel)cond });
            }

            // With no conditions the dialog is not shown at all.
            if (searchables.Any())
            {
                var viewModel = new FindReplaceViewModel(searchables, atStart ?? searchables.First(), navigator);
                viewModel.SetReport(report);
                view.DataContext = viewModel;
                view.ShowDialog();

                // Save settings.
                viewModel.SaveSettings();
            }
        }
    }
}
