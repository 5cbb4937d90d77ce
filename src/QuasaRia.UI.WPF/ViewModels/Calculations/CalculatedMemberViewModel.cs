/*
 * View model for editing a calculated member of an OLAP report: its name, caption, expression,
 * conditional overrides and user-defined run-after dependencies. Property setters write straight
 * into the wrapped CalculatedMember, set per-field validation messages and raise change
 * notifications, and those messages feed both the IDataErrorInfo indexer and the combined summary.
 * Name and expression changes call UpdateUniqueName, which takes the dimension from the first
 * non-blank expression and builds the unique name under it. Condition editing and run-after
 * selection open modal views through the IoC-resolved UIFactory and refresh the bound state only
 * when the user accepts. CommitChanges recomputes dependent members through the report's
 * CalculationPlugin and then validates.
 */
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Reports.Calculations;
using QuasaRia.Core.Olap.Reports.Plugins;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Security.ClaimTypes.ReportDesign.Calculations;
using QuasaRia.UI.WPF.Dialogs;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.Models.Progress;
using QuasaRia.UI.WPF.ViewModels.Hierarchies.Totals;
using QuasaRia.UI.WPF.Views.Calculations;
using Humanizer;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace QuasaRia.UI.WPF.ViewModels.Calculations
{
    /// <summary>
    /// Provides properties for creation and manipulation of a <see cref="CalculatedMember"/>.
    /// </summary>
    public abstract class CalculatedMemberViewModel : CalculationBuilderViewModel, IDataErrorInfo
    {
        /// <summary>
        /// Backing fields for the name and caption errors; null or whitespace means no error, and
        /// GenerateValidationMessage reads them directly.
        /// </summary>
        private string nameValidationMessage;
        private string captionValidationMessage;



        /// <summary>
        /// Gets or sets a table cell calculation name.
        /// </summary>
        public override string Name
        {
            get => CalculatedMember.CodeValue.GetValueAsString();
            set
            {
                // Invalid characters are stripped and null becomes an empty string, so this setter
                // never stores a null code value.
                var temp = value != null ? NameUtils.RemoveInvalidCharacters(value) : null;
                temp ??= string.Empty;
                var changedName = temp;
                // The comparison uses the cleaned value, so input that cleans down to the current
                // name changes nothing and raises no notifications.
                if (CalculatedMember.CodeValue.GetValueAsString() != changedName)
                {
                    // Name still returns the old value here because CodeValue is updated later, so
                    // the caption keeps following the name while it is blank or equals the old
                    // name without whitespace, ignoring case. Example: caption "Gross Margin" and
                    // old name "GrossMargin" match, so renaming to "NetMargin" sets the caption to
                    // "Net margin". Once the caption is edited to something else, it stops
                    // following.
                    if (string.IsNullOrWhiteSpace(Caption) || string.Equals(Caption.RemoveAllWhitespace(), Name, StringComparison.OrdinalIgnoreCase))
                    {
                        // Assigning through the Caption property also refreshes the caption
                        // validation message.
                        Caption = changedName.Humanize();
                    }

                    NameValidationMessage = string.IsNullOrWhiteSpace(changedName) ? "Name cannot be blank" : null;

                    // CodeValue must be stored before UpdateUniqueName runs, because that method
                    // reads Name to build the unique name.
                    CalculatedMember.CodeValue = new QuasaRia.Core.Data.Variant(changedName);
                    UpdateUniqueName();
                    RaisePropertyChanged(() => Name);
                }
            }
        }

        /// <summary>
        /// Gets or sets a cell calculation caption that is displayed in a report. The default is the display name.
        /// </summary>
        public string Caption
        {
            get => CalculatedMember.Caption;
            set
            {
                if (CalculatedMember.Caption != value)
                {
                    // A blank caption is still stored on the member; it is only flagged as an
                    // error.
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        CaptionValidationMessage = "Caption is required.";
                    }
                    else
                    {
                        CaptionValidationMessage = null;
                    }
                    CalculatedMember.Caption = value;
                    RaisePropertyChanged(() => Caption);
                }
            }
        }

        /// <summary>
        /// Gets or sets an expression that creates values for a table cell.
        /// </summary>
        public override string Expression
        {
            get
            {
                return base.Expression;
            }
            set
            {
                // Compares against the base getter, so assigning an unchanged expression skips the
                // unique-name rebuild and the notifications.
                if (Expression != value)
                {
                    // Any earlier expression error is cleared on change, and the unique name is
                    // rebuilt because the member's dimension is derived from its expressions.
                    ExpressionValidationMessage = null;
                    base.Expression = value;
                    UpdateUniqueName();
                    RaisePropertyChanged(() => ExpressionValidationMessage);
                    RaisePropertyChanged(() => ExpressionHasValidationErrors);
                    RaisePropertyChanged(() => ValidationMessage);
                    RaisePropertyChanged(() => HasValidationErrors);
                }
            }
        }

        /// <inheritdoc/>
        protected override string GenerateValidationMessage()
        {
            // Joins only the non-blank messages with newlines, in name, caption, expression order.
            // Example: a blank caption with a valid name and expression yields just "Caption is
            // required.".
            return new string[] { nameValidationMessage, captionValidationMessage, expressionValidationMessage }.JoinNonNullOrWhitespace(Environment.NewLine);
        }

        /// <summary>
        /// Gets or sets the validation message for the name.
        /// </summary>
        public string NameValidationMessage
        {
            get => nameValidationMessage;
            set
            {
                // Notifications fire only on a real change, and the summary properties are
                // refreshed too so bindings to the overall error state update.
                if (value != nameValidationMessage)
                {
                    nameValidationMessage = value;
                    RaisePropertyChanged(() => NameValidationMessage);
                    RaisePropertyChanged(() => NameHasValidationErrors);
                    RaisePropertyChanged(() => ValidationMessage);
                    RaisePropertyChanged(() => HasValidationErrors);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the name has errors.
        /// </summary>
        public bool NameHasValidationErrors => !string.IsNullOrWhiteSpace(nameValidationMessage);

        /// <summary>
        /// Gets or sets the validation message for the caption.
        /// </summary>
        public string CaptionValidationMessage
        {
            get => captionValidationMessage;
            set
            {
                if (value != captionValidationMessage)
                {
                    captionValidationMessage = value;
                    RaisePropertyChanged(() => CaptionValidationMessage);
                    RaisePropertyChanged(() => CaptionHasValidationErrors);
                    RaisePropertyChanged(() => ValidationMessage);
                    RaisePropertyChanged(() => HasValidationErrors);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the caption has errors.
        /// </summary>
        public bool CaptionHasValidationErrors => !string.IsNullOrWhiteSpace(captionValidationMessage);

        /// <inheritdoc/>
        public string this[string columnName]
        {
            // WPF bindings query this indexer per property; any property other than Name, Caption
            // or Expression gets null, meaning no error.
            get
            {
                string result = null;
                if (columnName == nameof(Name))
                {
                    result = NameValidationMessage;
                }
                else if (columnName == nameof(Caption))
                {
                    result = CaptionValidationMessage;
                }
                else if (columnName == nameof(Expression))
                {
                    result = ExpressionValidationMessage;
                }

                return result;
            }
        }

        /// <summary>
        /// Gets a value indicating if this calc has conditions.
        /// </summary>
        public bool HasConditions => CalculatedMember.ConditionalCalculations.Any();

        /// <summary>
        /// Gets a message explaining the conditions.
        /// </summary>
        public string ConditionMessage
        {
            get
            {
                // Stays empty when there are no conditional calculations, so a bound tooltip or
                // label shows nothing.
                string message = string.Empty;

                if (HasConditions)
                {
                    message = $"This calc is overridden under certain conditions.";
                }

                return message;
            }
        }

        /// <summary>
        /// Gets a value indicating wether this calc has user defined dependancies.
        /// </summary>
        public bool HasRunAfterMembers => CalculatedMember.UserDependencies != null && CalculatedMember.UserDependencies.Any();

        /// <summary>
        /// Gets a message for the tooltip indicating the user defined dependancies.
        /// </summary>
        public string RunAfterMessage
        {
            get
            {
                string message = "No user defined dependencies";
                if (HasRunAfterMembers)
                {
                    // Lists the dependencies by their Name, comma-separated, after a line break in
                    // the message.
                    var names = string.Join(", ", CalculatedMember.UserDependencies.Select(cm => cm.Name));
                    message = $"As well as those in the expression terms, this calculation runs after: \r\n{ names }";

                    return message;
                }

                return message;
            }
        }

        /// <summary>
        /// Gets the command to add ordering dependancies to a calc.
        /// </summary>
        public RelayCommand RunAfterCommand { get; protected set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalculatedMemberViewModel"/> class.
        /// </summary>
        /// <param name="report">The report.</param>
        /// <param name="calculatedMember">The calculated member.</param>
        /// <param name="subtotalsViewModel">The subtotals view model.</param>
        /// <param name="advancedFeaturesEnabled">If set to <c>true</c> [advanced features enabled].</param>
        public CalculatedMemberViewModel(OlapReport report, CalculatedMember calculatedMember, SubtotalsViewModel subtotalsViewModel, bool advancedFeaturesEnabled)
            : base(report, calculatedMember, subtotalsViewModel, advancedFeaturesEnabled)
        {
            // The subscription state at construction is also kept in a second field, separate from
            // the current flag.
            isSubscribedFromLibrary = LibraryPlugin.IsSubscribed(calculatedMember.Id, report);
            wasOriginallySubscribed = isSubscribedFromLibrary;


            var claims = new CalculationClaimTypes();
            // The command is created with the tool tip "RunAfterCalc" and the Unsecured claim.
            RunAfterCommand = new RelayCommand("RunAfterCalc", claims.Unsecured, p =>
            {
                // The command parameter is ignored; the command always opens the run-after dialog.
                RunAfter();
            });
        }

        /// <summary>
        /// updates a calc unique name based on its parent.
        /// </summary>
        public virtual void UpdateUniqueName()
        {
            // Any exception while resolving the expression leaves UniqueName empty; the final
            // assignment after the try block ensures it is never null.
            try
            {
                var calculatedMembers = AllCalculationsFunc();
                QuasaRia.Core.Olap.Elements.Dimensions.Dimension expressionDim = null;

                // The default expression is placed first so it takes precedence over conditional
                // expressions when choosing the dimension.
                var expressions = new List<ConditionalExpression> { CalculatedMember.DefaultExpression };
                expressions.AddRange(CalculatedMember.ConditionalCalculations);

                foreach (var conditionalExpression in expressions)
                {
                    if (!string.IsNullOrWhiteSpace(conditionalExpression.Expression) && expressionDim == null)
                    {
                        // Tuples are resolved against every calculation in the report, so terms
                        // that name other calculated members can be matched too.
                        var tuples = conditionalExpression.ExpressionTupleList(calculatedMembers, report, true);
                        expressionDim = conditionalExpression.FindDimensionOfExpression(tuples);
                        // Only the first non-blank expression is examined; if all are blank,
                        // expressionDim stays null and the member ends up with no dimension.
                        break;
                    }
                }

                CalculatedMember.Dimension = expressionDim;
                RaisePropertyChanged(() => DimensionCaption);

                // A unique name needs both a non-blank name and a dimension; otherwise the
                // dimension is cleared as well, so the two are never left half set.
                if (!string.IsNullOrWhiteSpace(Name) && CalculatedMember.Dimension != null)
                {
                    CalculatedMember.UniqueName = CalculatedMember.Dimension.CreateChildUniqueName(Name);
                }
                else
                {
                    CalculatedMember.UniqueName = null;
                    CalculatedMember.Dimension = null;
                }

            }
            catch (Exception)
            {
                // Dimension keeps whatever value it had when the exception was thrown, which may
                // be the old one or the newly found one.
                CalculatedMember.UniqueName = string.Empty;
            }

            CalculatedMember.UniqueName = CalculatedMember.UniqueName ?? string.Empty;
        }

        public override void CommitChanges()
        {
            // Dependent members are only recomputed for a valid expression; a CalculationException
            // becomes the expression error, while other exceptions propagate.
            if (!ExpressionHasValidationErrors)
            {
                try
                {
                    var calcPlugin = report.PluginManager.Get<CalculationPlugin>();
                    CalculatedMember.UpdateDependentMembers(report, calcPlugin.AllCalculatedMembers());
                }
                catch (QuasaRia.Core.Olap.Reports.Calculations.Exceptions.CalculationException ex)
                {
                    ExpressionValidationMessage = $"An error occurred while saving changes to {Name}.  Error: {ex.Message}.";
                }
            }
            // Validation runs whether or not the dependency update was attempted or succeeded.
            Validate();
        }

        /// <inheritdoc/>
        protected override void ConditionalCalculations()
        {
            // Loads the report into a conditional-calculations view model behind a progress
            // dialog, then shows it modally with that view model's Validate as the check.
            var uiFactory = IocContainer.Instance.Get<UIFactory>();

            ConditionalCalculationsView viewCalc = new ConditionalCalculationsView();

            var conditionalCalcsVM = new ConditionalCalculationsViewModel(this, AllCalculationsFunc, ExclusionsFunc);

            var progressDialog = new Views.Progress.ProgressDialog(null, new ProgressSettingsModel() { ShowCancelButton = false, ShowProgressBarIndeterminate = false });
            Action work = () =>
            {
                // SetReport receives the progress dialog so it can report progress while the
                // report is loaded.
                conditionalCalcsVM.SetReport(report, progressDialog);
            };
            var result = progressDialog.DoWork(work);
            if (result.Error != null)
            {
                // A loading failure is rethrown to the caller before the dialog is shown.
                throw result.Error;
            }

            viewCalc.DataContext = conditionalCalcsVM;

            var dialogResult = uiFactory.ShowModalView(viewCalc, "Edit Conditions", conditionalCalcsVM.Validate);
            if (dialogResult)
            {
                // Saving may change the member's expressions, so the unique name is rebuilt
                // afterwards, because any expression can supply the dimension.
                conditionalCalcsVM.Save();
                conditionalCalcsVM.Validate();
                UpdateUniqueName();

                Validate();

                // Every property that can change through the saved conditions is re-notified so
                // the editor redraws them.
                RaisePropertyChanged(() => Name);
                RaisePropertyChanged(() => Caption);
                RaisePropertyChanged(() => Expression);
                RaisePropertyChanged(() => HasConditions);
                RaisePropertyChanged(() => ConditionMessage);
                RaisePropertyChanged(() => RecalculateAfterHierarchies);
                RaisePropertyChanged(() => RecalculateAfterHierarchiesVisible);
            }
        }

        /// <summary>
        /// Creates a view for setting dependancies.
        /// </summary>
        protected void RunAfter()
        {
            var uiFactory = IocContainer.Instance.Get<UIFactory>();

            CalculationSelectionView viewCalc = new CalculationSelectionView();

            CalculationSelectionViewModel viewModel = viewCalc.ViewModel;
            // The selector starts from the existing dependencies, or an empty list when there are
            // none yet.
            viewModel.Initialise(RunAfterAvailableCalcList(), CalculatedMember.UserDependencies ?? new List<CalculatedMember>());
            viewCalc.DataContext = viewModel;

            // Only an explicit true accepts; false or null leaves the dependencies untouched.
            bool? result = uiFactory.ShowModalView(viewCalc, "Run After");
            if (result == true)
            {
                // The chosen set replaces the previous dependencies rather than adding to them.
                CalculatedMember.UserDependencies = viewModel.ChosenCalculations.ToList();
                RaisePropertyChanged(() => HasRunAfterMembers);
                RaisePropertyChanged(() => RunAfterMessage);
                Validate();
            }
        }

        /// <summary>
        /// Returns a list of calcs that may be dependent on.
        /// </summary>
        protected virtual IEnumerable<CalculatedMember> RunAfterAvailableCalcList()
        {
            // Excludes this member by reference, so a calculation cannot be chosen to run after
            // itself.
            return AllCalculationsFunc().Where(c => c != CalculatedMember);
        }
    }
}
