/*
 * Turns free-text filter expressions typed into a text box into member selections on a single
 * dimension, and keeps the text, the selection and the validation errors in step. Each edit to
 * Expression starts a debounced parse that runs after ValidationTaskDelay milliseconds unless a
 * newer edit or FinishedEditingExpression cancels it first. ParseExpression writes the parsed
 * members into the shared selection, and the mandatory and single-selection validators then add or
 * remove messages in validationErrors. Downstream change notification is gated by
 * expressionIsDirty, so listeners hear about a change only after something has marked the
 * expression dirty. In single-selection mode, extra members are trimmed back to the first one
 * after a parse and after the members dialog.
 */
namespace QuasaRia.UI.WPF.ViewModels.Selections.ControlTypes
{
    #region

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Core.Extensions;
    using Core.IoC;
    using Core.Logging;
    using Core.Olap;
    using Core.Olap.Elements;
    using Core.Olap.Elements.Dimensions;
    using Core.Olap.Elements.Members;
    using Core.Olap.Selections;
    using Core.Reports.Olap;
    using Core.Security.ClaimTypes;

    using QuasaRia.UI.WPF.Helpers;
    using QuasaRia.UI.WPF.Helpers.Commands;

    using Member = Core.Olap.Elements.Members.Member;
    using System.Windows;

    #endregion

    /// <summary>
    /// Acts as the WPF binding target for one dimension's text filter; IDataErrorInfo surfaces the
    /// joined validation messages only for the Expression column.
    /// </summary>
    public class TextBoxSelectionViewModel : SingleDimensionSelectionViewModel, IDataErrorInfo
    {
        #region Constants and Fields

        /// <summary>
        /// Debounce delay in milliseconds between the last keystroke and the background parse.
        /// </summary>
        public const int ValidationTaskDelay = 750;

        private string expression;

        /// <summary>
        /// Replaced as a whole through the ValidationErrors setter, but also mutated in place by
        /// Clear and the validators, which raise their own notifications or rely on UpdateUI.
        /// </summary>
        private List<string> validationErrors = new List<string>();

        /// <summary>
        /// Holds the token of the newest pending parse; each new edit cancels the previous source
        /// before replacing it, so only the latest edit's continuation can run.
        /// </summary>
        private CancellationTokenSource expressionValidationTaskTokenSource;

        /// <summary>
        /// Serialises access to the token source and to parsing between the delayed continuation
        /// and FinishedEditingExpression.
        /// </summary>
        private object syncRoot = new object();

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Negation is offered only when the caller allows it and the selection is not both
        /// single-mode and mandatory.
        /// </summary>
        public TextBoxSelectionViewModel(SingleDimensionSelection selection, OlapReport report, bool canNegate = true)
            : base(selection, report)
        {
            var claimTypes = new ClaimTypes();

            this.ResetCommand = new RelayCommand(
                "Reset",
                 claimTypes.Unsecured,
                parameter => this.Clear());

            this.ToggleNegateCommand = new RelayCommand(
                nameof(Negate),
                claimTypes.Unsecured,
                parameter => this.Negate = !this.Negate);

            this.GetMembersCommand = new RelayCommand(
                "Get Members",
                claimTypes.Unsecured,
                parameter => this.GetMembers());

            var isMandatory = this.IsSingleSelectionMode && this.selection.Mandatory;
            this.CanNegate = canNegate && !isMandatory;
        }

        #endregion


        /// <summary>
        /// Fixed at construction; see the constructor for how it is derived.
        /// </summary>
        public bool CanNegate { get; private set; }

        /// <summary>
        /// False between an edit and the end of its parse; FinishedEditingExpression uses it to
        /// decide whether a parse is still outstanding.
        /// </summary>
        public bool ExpressionParsed { get; private set; } = true;

        public Func<Member, bool> MemberFilter { get; set; }

        public bool Negate
        {
            get => Selection.Negate;

            set
            {
                // Writes straight through to the selection, and calls the base notifier rather
                // than the override, so a toggle notifies listeners even when expressionIsDirty is
                // false.
                if (Selection.Negate != value)
                {
                    Selection.Negate = value;
                    this.RaisePropertyChanged(() => this.Negate);
                    base.NotifySelectionChanged();
                }
            }
        }

        #region Implemented Interfaces

        #region IDataErrorInfo

        public override bool HasValidationErrors => this.validationErrors.Any();

        public override IEnumerable<string> ValidationErrors
        {
            get => this.validationErrors.AsEnumerable();

            set
            {
                // Copies the incoming sequence so later in-place Add and Remove calls do not touch
                // the caller's collection; the tooltip is refreshed here because it switches to
                // the error text.
                this.validationErrors = value.ToList();

                this.RaisePropertyChanged(() => this.ValidationErrors);
                this.RaisePropertyChanged(() => this.HasValidationErrors);
                this.RaisePropertyChanged(() => this.ValidationMessage);
                this.RaisePropertyChanged(() => this.TextBoxToolTip);
            }
        }

        /// <summary>
        /// Setting a new value only stores it and schedules a parse; the selection itself is not
        /// updated until the debounced task or FinishedEditingExpression runs.
        /// </summary>
        public override string Expression
        {
            get => this.expression;

            set
            {
                try
                {
                    if (this.expression != value)
                    {
                        using (new QuasaRiaWaitCursor())
                        {
                            this.expression = value;
                            this.expressionIsDirty = true;
                            // Marks the parse as outstanding so that leaving the box forces an
                            // immediate parse if the delay has not yet elapsed.
                            this.ExpressionParsed = false;

                            this.QueueExpressionValidationTask();

                            this.RaisePropertyChanged(() => this.Expression);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while storing or scheduling is logged and shown as the single
                    // validation message instead of being rethrown to the binding.
                    var logger = IocContainer.Instance.Get<IOldLogger>();
                    logger.Error<SingleDimensionSelectionViewModel>(
                        "An unexpected error occurred while parsing a selection expression.  Expression \""
                        + value
                        + "\", Dimension "
                        + this.Dimension.UniqueName,
                        ex);

                    this.ValidationErrors = new[]
                    {
                        ex.Message
                    };
                }
            }
        }

        /// <summary>
        /// Joins the non-blank messages with newlines; returns null rather than an empty string
        /// when there are no errors.
        /// </summary>
        public override string ValidationMessage
        {
            get
            {
                if (this.HasValidationErrors)
                {
                    return this.validationErrors.JoinNonNullOrWhitespace(Environment.NewLine);
                }

                return null;
            }
        }

        #endregion

        #endregion

        #region Public Properties

        public RelayCommand ResetCommand { get; private set; }

        public RelayCommand ToggleNegateCommand { get; private set; }

        public RelayCommand GetMembersCommand { get; private set; }

        #region IDataErrorInfo

        public string Error => this.ValidationMessage;

        public bool IsFocused { get; internal set; } = false;

        /// <summary>
        /// Only the Expression column reports errors; every other column name yields null.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string errorMessage = null;
                if (columnName == "Expression")
                {
                    errorMessage = this.ValidationMessage;
                }

                return errorMessage;
            }
        }

        #endregion

        /// <summary>
        /// Shows the errors when there are any, otherwise the dimension caption, or null if the
        /// selection has no dimension.
        /// </summary>
        public override string TextBoxToolTip
        {
            get
            {
                if (this.HasValidationErrors)
                {
                    return this.ValidationMessage;
                }

                return this.selection.Dimension?.Caption;
            }
        }

        #endregion

        #region Properties
        /// <summary>
        /// Derived from the selection on every read rather than cached.
        /// </summary>
        public bool IsSingleSelectionMode => this.selection.SelectionMode == SelectionMode.Single;
        #endregion

        /// <summary>
        /// Sets ExpressionParsed to true because an empty expression needs no pending parse; errors
        /// are cleared without notification because UpdateUI below raises them all.
        /// </summary>
        public override void Clear()
        {
            try
            {
                this.expression = string.Empty;
                this.expressionIsDirty = true;
                this.ExpressionParsed = true;

                this.validationErrors.Clear();

                base.Clear();

                // Runs after base.Clear so an emptied mandatory selection gets its required-value
                // message straight away.
                this.ValidateMandatorySelection();

                this.UpdateUI();
                this.NotifySelectionChanged();
            }
            catch (Exception ex)
            {
                IocContainer.Instance.Get<IOldLogger>().Error<TextBoxSelectionViewModel>(
                    "An unexpected error occurred while clearing the filter for '" + this.dimension?.UniqueName.RemoveSquareBrackets()
                    + "'.",
                    ex);

                IocContainer.Instance.Get<UIFactory>().ShowErrorDialog(ex);
            }
        }

        /// <summary>
        ///     copy the selection to a seleciton
        /// </summary>
        public override void UpdateSelection(ISelection selection)
        {
            base.UpdateSelection(selection);
            // Rebuilds the text from the copied selection without setting expressionIsDirty, so
            // this path does not notify listeners.
            this.expression = ExpressionParser.ToExpression((SingleDimensionSelection)selection);
            this.UpdateUI();
        }

        /// <summary>
        /// In single-selection mode, only the first incoming member is kept; for example, members
        /// A, B and C leave only A, and an empty input leaves the list empty.
        /// </summary>
        public override void SetSelectedMembers(IEnumerable<Member> selectedMembers)
        {
            var selectedMembersList = new List<Member>(selectedMembers.Count());

            if (IsSingleSelectionMode)
            {
                var firstSelectedMember = selectedMembers.FirstOrDefault();
                if (firstSelectedMember != null)
                {
                    selectedMembersList.Add(firstSelectedMember);
                }
            }
            else
            {
                selectedMembersList.AddRange(selectedMembers);
            }

            base.SetSelectedMembers(selectedMembersList);

            this.expression = ExpressionParser.ToExpression(this.selection);
            // Resets the errors because the text is regenerated from known members, then re-runs
            // only the mandatory and single-selection checks.
            this.ValidationErrors = Enumerable.Empty<string>();

            this.ValidateMandatorySelection();
            this.ValidateSingleSelection();

            this.RaisePropertyChanged(() => this.Expression);

            // only call the notifier if they have changed the expression, and not the entire panel
            this.NotifySelectionChanged();
        }

        /// <summary>
        /// Regenerates the text from the current selection without raising Expression, so bound
        /// controls only see it on the next notification.
        /// </summary>
        public void FormatExpression()
        {
            this.expression = ExpressionParser.ToExpression(this.selection);
        }

        /// <summary>
        /// Forwards to listeners only when the expression is dirty and then clears the flag, so
        /// repeated calls after one change notify once.
        /// </summary>
        public override void NotifySelectionChanged()
        {
            if (this.expressionIsDirty)
            {
                base.NotifySelectionChanged();
                this.expressionIsDirty = false;
            }
        }

        /// <summary>
        /// Parses synchronously and then applies both selection rules, without waiting for the
        /// debounce.
        /// </summary>
        public override void Validate()
        {
            this.ParseExpression(this.expression);
            this.ValidateSingleSelection();
            this.ValidateMandatorySelection();
        }

        /// <summary>
        /// Called when editing ends: it cancels any pending debounced parse and, if the latest text
        /// has not been parsed yet, parses it now under the same lock the continuation uses.
        /// </summary>
        public void FinishedEditingExpression()
        {
            try
            {
                lock (this.syncRoot)
                {
                    if (this.expressionValidationTaskTokenSource != null)
                    {
                        this.expressionValidationTaskTokenSource.Cancel();
                    }
                }

                lock (this.syncRoot)
                {
                    if (this.ExpressionParsed == false)
                    {
                        this.ParseAndUpdateUI();
                    }
                }

                // Trims to the first member before notifying, so listeners in single mode never
                // see more than one member from this path.
                this.LimitToFirstSelectedValue();
                this.NotifySelectionChanged();
            }
            catch (Exception ex)
            {
                IocContainer.Instance.Get<IOldLogger>().Error<TextBoxSelectionViewModel>(
                    "An unexpected error occurred while exiting filter " + this.Selection.DimensionNames.JoinNonNullOrWhitespace(", ") + ".",
                    ex);
            }
        }

        /// <summary>
        /// Typing A then AB within 750 ms cancels the first token, so only the AB continuation
        /// parses; passing the token to ContinueWith also skips continuations cancelled before the
        /// delay elapses.
        /// </summary>
        private void QueueExpressionValidationTask()
        {
            // wait for the last validation task to finish
            lock (this.syncRoot)
            {
                if (this.expressionValidationTaskTokenSource != null)
                {
                    this.expressionValidationTaskTokenSource.Cancel(false);
                }

                // Created inside the lock so that a continuation reading the field always sees
                // either the old or the new source, never a half-replaced one.
                this.expressionValidationTaskTokenSource = new CancellationTokenSource();
            }

            // continue on the caller's context (the UI thread) when there is one
            var continuationScheduler = SynchronizationContext.Current != null
                ? TaskScheduler.FromCurrentSynchronizationContext()
                : TaskScheduler.Current;

            // wait for future changes to the expression
            Task.Delay(TextBoxSelectionViewModel.ValidationTaskDelay).ContinueWith(
                t =>
                {
                    // wait for the last validation task to finish
                    lock (this.syncRoot)
                    {
                        // only execute if the task has not been cancelled while waiting
                        if (this.expressionValidationTaskTokenSource.Token.IsCancellationRequested == false)
                        {
                            // This runs on the caller's synchronization context when one was
                            // present, so property change notifications come from the UI thread.
                            this.ParseAndUpdateUI();
                        }
                    }
                }, this.expressionValidationTaskTokenSource.Token, TaskContinuationOptions.None, continuationScheduler);
        }

        /// <summary>
        /// Validation and notification run only when the parse changed the members with no errors,
        /// but the UI is refreshed and ExpressionParsed set in every case, so failed parses still
        /// show their messages.
        /// </summary>
        private void ParseAndUpdateUI()
        {
            if (this.ParseExpression(this.expression))
            {
                this.ValidateMandatorySelection();
                this.ValidateSingleSelection();
                this.NotifySelectionChanged();
            }

            this.UpdateUI();

            this.ExpressionParsed = true;
        }

        /// <summary>
        /// Opens the member dialog seeded with the current members and the matching selection mode;
        /// a MemberFilter, if set, limits which members are offered.
        /// </summary>
        private void GetMembers()
        {
            try
            {
                QuasaRia.SharedClientServices.MemberSelection.SelectMembersSettings settings;
                var mode = IsSingleSelectionMode ? SelectionMode.Single : SelectionMode.Multiple;

                settings = new SharedClientServices.MemberSelection.SelectMembersSettings(this.report, this.dimension, this.selection.SelectedMembers, mode);

                if (MemberFilter != null)
                {
                    settings.MemberFilter = MemberFilter;
                }

                IEnumerable<Member> selectedMembers;
                if (MemberSelectionHelper.SelectMembersWithDialog(settings, out selectedMembers))
                {
                    // change the cursor and set back to default after for unit test support
                    using (new QuasaRiaWaitCursor())
                    {
                        // only set the members if something changed
                        if (this.selection.SelectedMembers.SequenceEqual(selectedMembers) == false)
                        {
                            this.SetSelectedMembers(selectedMembers);
                            // Set after SetSelectedMembers so that the following
                            // NotifySelectionChanged actually reaches listeners for dialog-driven
                            // changes.
                            this.expressionIsDirty = true;

                            this.NotifySelectionChanged();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                IocContainer.Instance.Get<IOldLogger>().Error<TextBoxSelectionViewModel>(
                    "An unexpected error occurred while getting the members for dimension '" + this.dimension?.UniqueName.RemoveSquareBrackets() + "'.",
                    ex);

                IocContainer.Instance.Get<UIFactory>().ShowErrorDialog(ex);
            }
        }

        /// <summary>
        /// Raises the bindings that depend on text, negation and errors; TextBoxToolTip is not
        /// included here.
        /// </summary>
        private void UpdateUI()
        {
            this.RaisePropertyChanged(() => this.Expression);
            this.RaisePropertyChanged(() => this.Negate);
            this.RaisePropertyChanged(() => this.ValidationErrors);
            this.RaisePropertyChanged(() => this.HasValidationErrors);
            this.RaisePropertyChanged(() => this.ValidationMessage);
        }

        /// <summary>
        /// When the selection is valid, the message returned by the validator is removed from the
        /// list so a previously reported error disappears; otherwise it is added once.
        /// </summary>
        private void ValidateSingleSelection()
        {
            string errorMessage;
            if (QuasaRia.SharedClientServices.Validators.SelectionValidator.IsValidForSingleSelection(this.selection, out errorMessage))
            {
                this.validationErrors.Remove(errorMessage);
            }
            else
            {
                this.AddValidationMessage(errorMessage);
            }
        }

        /// <summary>
        /// Same add-or-remove pattern as ValidateSingleSelection, but for the mandatory-value rule.
        /// </summary>
        private void ValidateMandatorySelection()
        {
            string errorMessage;
            if (QuasaRia.SharedClientServices.Validators.SelectionValidator.IsValidForMandatorySelection(this.selection, out errorMessage))
            {
                this.validationErrors.Remove(errorMessage);
            }
            else
            {
                this.AddValidationMessage(errorMessage);
            }
        }

        /// <summary>
        /// Skips messages already present, so repeated validation never duplicates an entry or
        /// raises needless notifications.
        /// </summary>
        private void AddValidationMessage(string message)
        {
            if (this.validationErrors.Contains(message) == false)
            {
                this.validationErrors.Add(message);
                this.RaisePropertyChanged(() => this.ValidationErrors);
                this.RaisePropertyChanged(() => this.HasValidationErrors);
                this.RaisePropertyChanged(() => this.ValidationMessage);
            }
        }

        /// <summary>
        /// Parses the expression into the selection and returns true if the selection changed without validation errors
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        private bool ParseExpression(string expression)
        {
            bool selectionChanged = false;
            const string badTypeMessage = "A value in the filter is not in the correct type.";

            try
            {
                var result = new ExpressionParser(
                    ExpressionParserConfiguration.CreateFromReport(this.report, false, this.Selection.ValidateOnChange, true))
                    .ParseExpression(expression, this.selection.Dimension);
                this.ValidationErrors = result.ValidationErrors;

                // Computed before the selection is overwritten: it is true only when there are no
                // errors and the parsed members differ from the current ones in content or order.
                selectionChanged = !this.ValidationErrors.Any() && !this.selection.SelectedMembers.SequenceEqual(result.Members);

                // The selection is replaced even when the parse reported errors, so the selection
                // always mirrors the latest text.
                this.selection.ClearSelectedMembers();

                this.selection.AddRange(result.Members);
                // add the invalid members to allow the query interface invalid selection validation logic to work
                this.selection.AddRange(result.InvalidMembers);
                // May re-enter ParseExpression with a shortened expression when single mode
                // receives several members.
                this.LimitToFirstSelectedValue();
            }
            catch (FormatException)
            {
                // A value of the wrong type is reported as one fixed message; the selection is
                // left as it was before the parse.
                this.ValidationErrors = new[]
                {
                    badTypeMessage
                };
            }
            catch (AggregateException e)
            {
                // Parallel parsing can wrap failures; only when every inner exception is a
                // FormatException is it treated as a type error, and anything else is rethrown to
                // the caller.
                bool allAreFormatExceptions = e.InnerExceptions.All(inner => inner is FormatException);

                if (allAreFormatExceptions)
                {
                    this.ValidationErrors = new[]
                    {
                            badTypeMessage
                    };
                }
                else
                {
                    throw;
                }
            }

            return selectionChanged;
        }

        /// <summary>
        /// Acts only in single-selection mode with more than one member, and rewrites the text to
        /// just the first member.
        /// </summary>
        void LimitToFirstSelectedValue()
        {
            if (IsSingleSelectionMode && this.selection.SelectedMembers.Count() > 1)
            {
                var firstMember = this.selection.SelectedMembers.First();
                // Rebuilds the expression from the first member's code followed by a trailing
                // separator; for example, code 7 with others selected becomes "7, ", which parses
                // back to one member.
                this.expression = firstMember.CodeValue.ToString() + ", ";
                this.ParseExpression(this.expression);
                this.expressionIsDirty = true;
                this.ValidateSingleSelection();
                this.UpdateUI();
            }
        }
    }
}
