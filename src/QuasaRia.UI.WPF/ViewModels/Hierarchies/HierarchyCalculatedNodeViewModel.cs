/*
 * Edits one calculated node of a parent-child hierarchy, whose value comes from an expression on a
 * calculated member. Each change to the expression starts a short delayed validation. A newer edit
 * cancels a pending one, so only the last edit in a burst is validated. Validation compiles the
 * expression against every calculation known to the report and the hierarchy being edited, then
 * runs the member validator and keeps only the first error. The edit command opens a modal dialog
 * on a clone of the member and swaps the result in only when the dialog is accepted. It then
 * re-announces every derived property and validates again.
 */
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Reports.Calculations.Validation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Data;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Reports.Calculations;
using QuasaRia.Core.Olap.Reports.Calculations.Exceptions;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.UI.WPF.Dialogs;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionTreeView;
using QuasaRia.UI.WPF.Views.Calculations;
using Xceed.Wpf.Toolkit;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.DSLs;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.UI.WPF.ViewModels.Calculations;
using QuasaRia.UI.WPF.Helpers.FindReplace;

namespace QuasaRia.UI.WPF.ViewModels.Hierarchies
{
    [System.Diagnostics.DebuggerDisplay("{Name} - {Caption}")]
    public class HierarchyCalculatedNodeViewModel : HierarchyNodeViewModel, ISearchableViewModel
    {
        #region Members

        /// <summary>
        /// Delay in milliseconds between the last expression edit and its validation.
        /// </summary>
        private const int ValidationTaskDelay = 250;
        private string expressionValidationMessage;
        // Cancellation token source for cancelling existing validation task
        private CancellationTokenSource expressionValidationTaskTokenSource;
        #endregion

        /// <summary>
        /// Assumes the node's member is a calculated member. The setter replaces the member on the
        /// node instead of copying values into it.
        /// </summary>
        public CalculatedMember CalculatedMember
        {
            get { return (CalculatedMember)HierarchyNode.Member; }
            set { HierarchyNode.SetMember(value); }
        }
        public override string Name
        {
            get
            {
                return HierarchyNode?.Member?.CodeValue.GetValueAsString();
            }

            set
            {
                // Strips invalid characters first; a rename to an identical cleaned value does
                // nothing.
                var validValue = value?.RemoveInvalidCharacters() ?? string.Empty;
                if (Name != validValue)
                {
                    ValidateName(validValue);

                    // copy name to caption if caption is blank or caption is equal with name to ensure caption always equal with name at beginning
                    // caption can't be blank
                    if (Caption == null || Caption == Name)
                    {
                        Caption = validValue;
                    }

                    // Unlike the unique name of an aggregation node, the unique name here is not
                    // set on rename; Validate refreshes it through UpdateUniqueName.
                    HierarchyNode.Member.CodeValue = new Variant(validValue);
                    RaisePropertyChanged(() => Name);
                    RaisePropertyChanged(() => NameAndCaption);
                    RaiseErrorEvents();
                }
            }
        }

        public override string Caption
        {
            get
            {
                return HierarchyNode?.Member?.EvaluateMemberCaption().GetValueAsString();
            }

            set
            {
                if (Caption != value)
                {
                    // A blank caption records an error but is still stored on the member.
                    CaptionValidationMessage = string.IsNullOrWhiteSpace(value) ? "Caption is required." : null;

                    (HierarchyNode.Member as CalculatedMember).Caption = value;
                    RaisePropertyChanged(() => Caption);
                    RaisePropertyChanged(() => NameAndCaption);
                    RaiseErrorEvents();
                }
            }
        }

        [TrackChangeProperty]
        public string Expression
        {
            get
            {
                return CalculatedMember.DefaultExpression.Expression;
            }

            set
            {
                if (Expression != value)
                {
                    CalculatedMember.DefaultExpression.Expression = value;
                    // Validation is queued instead of run directly, so typing is not slowed by a
                    // compile on every keystroke.
                    QueueExpressionValidationTask();
                    RaisePropertyChanged(() => Expression);
                    RaisePropertyChanged(() => HasExpression);
                    RaiseErrorEvents();
                }
            }
        }

        public bool HasExpression
        {
            get { return !string.IsNullOrWhiteSpace(Expression); }
        }

        /// <summary>
        /// Errors for the Expression property come from the expression validation. Errors for every
        /// other property come from the base lookup.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                string result = null;

                if (columnName == "Expression")
                {
                    result = ExpressionValidationMessage;
                }
                else
                {
                    result = base[columnName];
                }

                return result;
            }
        }

        public string ExpressionValidationMessage
        {
            get { return expressionValidationMessage; }
            set
            {
                if (value != expressionValidationMessage)
                {
                    expressionValidationMessage = value;
                    RaisePropertyChanged(() => ExpressionValidationMessage);
                    RaisePropertyChanged(() => ExpressionHasValidationErrors);
                    RaiseErrorEvents();
                    // Raising Expression as well makes bindings on the expression field look up
                    // its error again.
                    RaisePropertyChanged(() => Expression);
                }
            }
        }

        public bool HasConditions => CalculatedMember.ConditionalCalculations.Any();

        public string ConditionMessage
        {
            get
            {
                string expressionHasConditionsMessage = string.Empty;

                if (HasConditions)
                {
                    expressionHasConditionsMessage =
                    "This calc is overridden under certain conditions.";

                }

                return expressionHasConditionsMessage;
            }
        }

        /// <summary>
        /// Null and empty dependency lists both count as having none.
        /// </summary>
        public bool HasRunAfterMembers => CalculatedMember.UserDependencies != null && CalculatedMember.UserDependencies.Any();

        public string RunAfterMessage
        {
            get
            {
                string expressionHasRunAfterMembers = "No user defined dependencies";
                if (HasRunAfterMembers)
                {
                    expressionHasRunAfterMembers =
                            string.Join(", ", CalculatedMember.UserDependencies.Select(cm => cm.Name));
                    // Example: dependencies named A and B give the header line followed by "A, B".
                    return "As well as those in the expression terms, this calculation runs after: \r\n" + expressionHasRunAfterMembers;
                }

                return expressionHasRunAfterMembers;
            }
        }

        [TrackChangeProperty]
        public override bool IsHidden
        {
            get { return HierarchyNode.Hidden; }
            set
            {
                HierarchyNode.Hidden = value;
                RaisePropertyChanged(() => IsHidden);
                RaiseUpdateHiddenEvent();
            }
        }

        #region Commands

        public RelayCommand EditCalculationCommand { get; private set; }

        #endregion

        #region Constructor
        public HierarchyCalculatedNodeViewModel(OlapReport report, ParentChildHierarchyViewModel hierarchyViewModel, ParentChildNode hierarchyNode, HierarchyNodeViewModel parentNode, bool isReadOnly)
            : base(report, hierarchyViewModel, hierarchyNode, parentNode, isReadOnly)
        {
            // Open to every user; the claim set passed is the unsecured one.
            EditCalculationCommand = new RelayCommand("Edit Calculation", new ClaimTypes().Unsecured, p => EditCalculation(), null);
        }
        #endregion
        /// <summary>
        /// Guards the token source, which is touched by both the queuing code and the delayed
        /// continuation.
        /// </summary>
        private object syncRoot = new object();

        public bool ExpressionHasValidationErrors => !string.IsNullOrWhiteSpace(expressionValidationMessage);

        public override void CommitChanges()
        {
            base.CommitChanges();
            // Validates again after committing, so errors match the committed state.
            Validate();
        }

        public override void Validate()
        {
            // Cleared first so the null check below shows whether compilation succeeded.
            ExpressionValidationMessage = null;

            var calcExpression = CalculatedMember.DefaultExpression.Expression;
            var calcMembers = GetAllHierarchyCalculations();

            try
            {
                if (!string.IsNullOrEmpty(calcExpression))
                {
                    // An empty expression skips compilation but still updates dependent members
                    // and still goes through the member validator.
                    new CalculationEvaluator(report, calcMembers).Compile(calcExpression);
                }

                UpdateDependentMembers();
            }
            catch (System.Exception ex)
            {
                IocContainer.Instance.Get<IOldLogger>().Debug<CalculatedMemberValidator>($"Could not parse calculation expression: {calcExpression}.", ex);
                // The error is shown together with the expression that failed.
                ExpressionValidationMessage = ex.Message + System.Environment.NewLine + "Expression: " + calcExpression;
            }

            // The member validator runs only when compilation raised no error.
            if (expressionValidationMessage == null)
            {
                try
                {
                    var validator = new CalculatedMemberValidator(report, calcMembers, HierarchyNode.Hierarchy.GetDimension());
                    var validationMessages = validator.Validate(CalculatedMember, false);

                    if (validationMessages.Any())
                    {
                        // Only show first error.
                        ExpressionValidationMessage = validationMessages.First().Message;
                    }
                }
                catch (System.Exception ex)
                {
                    IocContainer.Instance.Get<IOldLogger>().Debug<CalculatedMemberValidator>($"Could not parse calculation expression: {calcExpression}.", ex);
                    ExpressionValidationMessage = ex.Message + System.Environment.NewLine + "Expression: " + calcExpression;
                }
            }

            // Clearing the source means a continuation that fires later finds no source and skips
            // validation.
            expressionValidationTaskTokenSource = null;

            // The unique name is refreshed and base validation runs whether or not errors were
            // found.
            UpdateUniqueName();
            base.Validate();
        }

        private void RecursiveFindCalculations(HierarchyNodeViewModel hnvm, List<CalculatedMember> result)
        {
            // Calculations with an empty unique name, or with the literal unique name compared
            // here, are not collected.
            if (hnvm.HierarchyNode.Member is CalculatedMember currentCalc
                && !string.IsNullOrEmpty(currentCalc.UniqueName)
                && currentCalc.UniqueName != "FC_ToBeReplaced")
            {
                result.Add(currentCalc);
            }

            // Only children whose member is a calculation are searched, so calculations below a
            // non-calculated child are not reached.
            hnvm.ChildrenNodes.Where(cn => cn.HierarchyNode.Member is CalculatedMember).ToList().ForEach(cn => RecursiveFindCalculations(cn, result));
        }

        private List<CalculatedMember> EditingHierarchyCalcMembers()
        {
            List<CalculatedMember> hierarchyCalcs = new List<CalculatedMember>();
            // Collects calculations from every root, so the dialog sees the whole hierarchy being
            // edited.
            foreach (var rn in hierarchyViewModel.RootNodes)
            {
                RecursiveFindCalculations(rn, hierarchyCalcs);
            }
           
            return hierarchyCalcs;
        }

        private void EditCalculation()
        {
            // Pending edits are pushed to the model first, so the clone and the collected
            // calculations reflect them.
            hierarchyViewModel.CommitChangesToModel();

            UIFactory uiFactory = IocContainer.Instance.Get<UIFactory>();

            var calculationView = new HierarchyCalculationView();

            // The dialog edits a clone, so cancelling leaves the original member untouched.
            HierarchyCalculationViewModel calculationViewModel = new HierarchyCalculationViewModel(report, (CalculatedMember)CalculatedMember.Clone(), HierarchyNode.Hierarchy, EditingHierarchyCalcMembers(), false);
            calculationView.DataContext = calculationViewModel;

            if (uiFactory.ShowModalView(calculationView, "Edit Calculated Node", null, null))
            {
                // Accepting replaces the node's member with the edited clone. Every property
                // derived from it is then announced again, because none of their setters ran.
                CalculatedMember = calculationViewModel.CalculatedMember;

                RaisePropertyChanged(() => Name);
                RaisePropertyChanged(() => Caption);
                RaisePropertyChanged(() => Expression);
                RaisePropertyChanged(() => HasExpression);
                RaisePropertyChanged(() => HasConditions);
                RaisePropertyChanged(() => ConditionMessage);
                RaisePropertyChanged(() => HasRunAfterMembers);
                RaisePropertyChanged(() => RunAfterMessage);
                Validate();
            }
        }

        protected override string GenerateValidationMessage()
        {
            // Empty messages are skipped when the three errors are joined with newlines.
            return new[] { nameValidationMessage, captionValidationMessage, expressionValidationMessage }.JoinNonNullOrWhitespace(System.Environment.NewLine);
        }

        /// <summary>
        /// Each call cancels the previous token source and creates a new one. After the delay, the
        /// continuation runs only if its token was not cancelled, and it checks the current source
        /// again under the lock. Example: edits at 0 ms and 100 ms cancel the first wait, so only
        /// one validation runs, at about 350 ms. The continuation uses the UI synchronization
        /// context when one exists, so Validate runs on the caller's thread.
        /// </summary>
        private void QueueExpressionValidationTask()
        {
            lock (syncRoot)
            {
                // Cancel existing task
                if (expressionValidationTaskTokenSource != null)
                    expressionValidationTaskTokenSource.Cancel(false);

                // Create new token source for next task
                this.expressionValidationTaskTokenSource = new CancellationTokenSource();
            }

            // Queue task
            Task.Delay(ValidationTaskDelay).ContinueWith(t =>
            {
                // If multiple requests are queued when delay completes, only the last should be executed
                lock (syncRoot)
                {
                    // The source may already have been cleared by a Validate that ran since this
                    // task was queued.
                    if (expressionValidationTaskTokenSource != null)
                    {
                        if (!expressionValidationTaskTokenSource.Token.IsCancellationRequested)
                        {
                            Validate();
                        }
                    }
                }
            }, expressionValidationTaskTokenSource.Token, TaskContinuationOptions.None,
               SynchronizationContext.Current != null ? TaskScheduler.FromCurrentSynchronizationContext() : TaskScheduler.Current);
        }

        /// <summary>
        /// Helper method to update the dependent calculation members if any separators or renaming has taken place resulting in a materially different
        /// expression (code) representation.
        /// </summary>
        private void UpdateDependentMembers()
        {
            try
            {
                // Uses the same set of calculations as compilation, so dependents are resolved
                // against the hierarchy as edited.
                CalculatedMember.UpdateDependentMembers(report, GetAllHierarchyCalculations());
            }
            // Exceptions can occur as the validate method is used on each key stroke now. We don't want to prevent the user typing. Its checked on save later anyway.
            catch (CalculationException)
            {
            }
        }

        /// <summary>
        /// Get all the calculations query items from the report and the ones being edited in the WPF application.
        /// </summary>
        private UniqueList<CalculatedMember> GetAllHierarchyCalculations()
        {
            var calcMembers = new UniqueList<CalculatedMember>();
            // The calculation plugin may be missing. In that case, only the calculations held by
            // the hierarchy view model are used.
            var calcPlugin = report.PluginManager.GetIfExists<CalculationPlugin>();
            if (calcPlugin != null)
            {
                // Report calculations owned by a hierarchy are skipped; the view model's
                // collection is added instead, which carries the edits in progress.
                calcMembers.AddRange(calcPlugin.CalculatedMembers.Where(c => !c.Owner.IsOwnedByHierarchy()));
            }

            calcMembers.AddRange(hierarchyViewModel.CalculatedMembers);
            return calcMembers;
        }
    }
}
