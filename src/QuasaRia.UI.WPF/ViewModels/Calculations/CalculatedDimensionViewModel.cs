/*
 * Backs an editor for one calculated dimension of an OLAP report, exposing its name, caption and
 * expression for binding along with a validation message for each. Edits go straight to the
 * wrapped CalculatedDimension. Name and caption are checked inside their setters, while expression
 * edits queue a delayed validation that cancels any earlier pending one. The field messages feed
 * ValidationMessage, HasValidationErrors, the IDataErrorInfo members and ParserFeedback. Operator
 * commands and the Add methods insert text at CaretIndex, and Validate reruns every check at once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using QuasaRia.Core;
using QuasaRia.Core.DSLs;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Library;
using QuasaRia.Core.Olap.Reports.Calculations;
using QuasaRia.Core.Olap.Reports.Calculations.Validation;
using QuasaRia.Core.Olap.Reports.Plugins;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Security.ClaimTypes.ReportDesign.Calculations;
using QuasaRia.Core.Validation;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.ViewModels.Library;
using Humanizer;
using Microsoft.Extensions.Logging;

namespace QuasaRia.UI.WPF.ViewModels.Calculations
{
    /// <summary>
    /// Implements IDataErrorInfo so bound WPF controls can show NameValidationMessage,
    /// CaptionValidationMessage and ExpressionValidationMessage per property through the indexer
    /// below.
    /// </summary>
    public class CalculatedDimensionViewModel : QuasaRiaViewModel, ILibraryObjectViewModel, IDataErrorInfo
    {
        /// <summary>
        /// Guards the swap of the token source in QueueExpressionValidationTask and the whole body
        /// of each delayed validation, so two queued validations never run their bodies at the same
        /// time.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Milliseconds to wait after an expression edit before validating. An edit within this
        /// window cancels the waiting run, so fast typing is validated only after a pause.
        /// </summary>
        private const int ValidationTaskDelay = 250;

        private readonly OlapReport report;
        private readonly CalculatedDimension calculatedDimension;
        public CalculatedDimension CalculatedDimension => calculatedDimension;

        /// <summary>
        /// Called afresh on each validation, so the validator sees the current set of calculated
        /// dimensions rather than a snapshot taken at construction.
        /// </summary>
        public Func<IEnumerable<CalculatedDimension>> AllCalculatedDimensionsFunc { get; set; }

        private bool isSubscribedFromLibrary;
        /// <summary>
        /// Subscription state at construction. SubscriptionStatusChanged compares the current flag
        /// against it.
        /// </summary>
        private readonly bool wasOriginallySubscribed;

        private int caretIndex;

        private string nameValidationMessage;
        private string captionValidationMessage;
        private CancellationTokenSource expressionValidationTaskTokenSource;
        private string expressionValidationMessage;
        /// <summary>
        /// Character span of the first parser error that names a token. It is null when there is no
        /// such error or when the expression is blank.
        /// </summary>
        private (int StartIndex, int EndIndex)? expressionValidationErrorLocation;

        private bool canDelete;

        /// <summary>
        /// Reads the library subscription once and keeps a copy, so later toggles of
        /// IsSubscribedFromLibrary can be detected. Each operator command uses the unsecured claim
        /// and inserts its literal symbol at the caret.
        /// </summary>
        public CalculatedDimensionViewModel(OlapReport report, CalculatedDimension calculatedDimension,
            Func<IEnumerable<CalculatedDimension>> allCalculatedDimensionsFunc)
        {
            this.report = report;
            this.calculatedDimension = calculatedDimension;
            AllCalculatedDimensionsFunc = allCalculatedDimensionsFunc;
            CanDelete = true;
            isSubscribedFromLibrary = LibraryPlugin.IsSubscribed(calculatedDimension.Id, report);
            wasOriginallySubscribed = isSubscribedFromLibrary;

            var claims = new CalculationClaimTypes();
            InsertPlusSignCommand = new RelayCommand("+", claims.Unsecured, p => InsertAtCaret("+"));
            InsertMinusSignCommand = new RelayCommand("-", claims.Unsecured, p => InsertAtCaret("-"));
            InsertMultiplicationSignCommand = new RelayCommand("*", claims.Unsecured, p => InsertAtCaret("*"));
            InsertDivisionSignCommand = new RelayCommand("/", claims.Unsecured, p => InsertAtCaret("/"));
            InsertLeftBracketCommand = new RelayCommand("(", claims.Unsecured, p => InsertAtCaret("("));
            InsertRightBracketCommand = new RelayCommand(")", claims.Unsecured, p => InsertAtCaret(")"));
            InsertAmpersandCommand = new RelayCommand("&", claims.Unsecured, p => InsertAtCaret("&"));
        }


        public string Name
        {
            get => calculatedDimension.Name;
            set
            {
                // Strips characters that are invalid under the legacy set and turns null into an
                // empty string, so the comparison and UniqueName below never see null.
                var newName = value?.RemoveInvalidCharacters(NameUtils.InvalidCharacterSetCategory.Legacy) ??
                              string.Empty;
                if (calculatedDimension.Name != newName)
                {
                    // If the caption has never been edited, assume that the user wants the caption humanized using the human readable name
                    if (string.IsNullOrWhiteSpace(Caption) ||
                        string.Equals(Caption.RemoveAllWhitespace(), Name, StringComparison.OrdinalIgnoreCase))
                    {
                        // Example: with Name "TotalSales" and Caption "Total Sales", the caption
                        // with its whitespace removed matches the name, so renaming to "NetSales"
                        // sets Caption to "Net Sales". A caption edited to anything else is left
                        // alone. Assigning Caption here also runs its blank check.
                        Caption = newName.Humanize(LetterCasing.Title);
                    }

                    // Cannot have whitespace-only names
                    NameValidationMessage = string.IsNullOrWhiteSpace(newName) ? "Name cannot be blank" : null;

                    // Update the UniqueName
                    calculatedDimension.UniqueName = newName.ToUniqueName();

                    RaisePropertyChanged(nameof(Name));
                }
            }
        }

        public string NameValidationMessage
        {
            get => nameValidationMessage;
            set
            {
                if (value != nameValidationMessage)
                {
                    nameValidationMessage = value;
                    RaisePropertyChanged(nameof(NameValidationMessage));
                    RaisePropertyChanged(nameof(ValidationMessage));
                    RaisePropertyChanged(nameof(HasValidationErrors));
                }
            }
        }

        /// <summary>
        /// This human readable text is displayed to the user.
        /// </summary>
        public string Caption
        {
            get => calculatedDimension.Caption;
            set
            {
                if (calculatedDimension.Caption != value)
                {
                    // Cannot have blank captions
                    CaptionValidationMessage = string.IsNullOrWhiteSpace(value) ? "Caption is required." : null;
                    // The blank check runs before the value is stored, and the value is stored
                    // even when it is blank, so the editor keeps the typed text while flagging it.
                    calculatedDimension.Caption = value;

                    RaisePropertyChanged(nameof(Caption));
                }
            }
        }

        public string CaptionValidationMessage
        {
            get => captionValidationMessage;
            set
            {
                if (value != captionValidationMessage)
                {
                    captionValidationMessage = value;
                    RaisePropertyChanged(nameof(CaptionValidationMessage));
                    RaisePropertyChanged(nameof(ValidationMessage));
                    RaisePropertyChanged(nameof(HasValidationErrors));
                }
            }
        }

        /// <summary>
        /// Reads only DefaultExpression, but writing replaces the whole expression list with a
        /// single ConditionalExpression built from the text.
        /// </summary>
        public virtual string Expression
        {
            get => calculatedDimension.DefaultExpression?.Expression ?? string.Empty;
            set
            {
                if (Expression != value)
                {
                    // The empty string marks validation as pending. ParserFeedback shows
                    // "Validating..." until the queued task sets a message or null, and the empty
                    // string does not count as an error because HasValidationErrors ignores
                    // whitespace.
                    ExpressionValidationMessage = "";
                    calculatedDimension.SetExpressions(new[] { new ConditionalExpression(value) });
                    // Queued after the new expression is stored, because the delayed task reads
                    // the expression from calculatedDimension and not from this setter.
                    QueueExpressionValidationTask();
                    RaisePropertyChanged(nameof(Expression));
                    RaisePropertyChanged(nameof(ExpressionValidationMessage));
                    RaisePropertyChanged(nameof(ValidationMessage));
                    RaisePropertyChanged(nameof(HasValidationErrors));
                }
            }
        }

        public string ExpressionValidationMessage
        {
            get => expressionValidationMessage;
            set
            {
                if (value != expressionValidationMessage)
                {
                    expressionValidationMessage = value;
                    RaisePropertyChanged(nameof(ExpressionValidationMessage));
                    RaisePropertyChanged(nameof(ValidationMessage));
                    RaisePropertyChanged(nameof(HasValidationErrors));
                    RaisePropertyChanged(nameof(ParserFeedback));
                    // Raising Expression makes bound controls query the indexer again, so the
                    // error shown on the expression box follows the new message.
                    RaisePropertyChanged(nameof(Expression));
                }
            }
        }

        public string ValidationMessage => GenerateValidationMessage();

        private string GenerateValidationMessage()
        {
            // Order is name, caption, then expression. The join helper receives all three
            // messages, including the empty string used while expression validation is pending.
            return new[] {nameValidationMessage, captionValidationMessage, expressionValidationMessage}.JoinNonNullOrWhitespace(Environment.NewLine);
        }

        public bool HasValidationErrors => !string.IsNullOrWhiteSpace(ValidationMessage);

        public string ParserFeedback
        {
            get
            {
                // Three states: an empty string means validation is pending, non-empty text is the
                // error, and null means the last validation passed, in which case the result type
                // is shown.
                if (!(ExpressionValidationMessage == null)) return string.IsNullOrEmpty(ExpressionValidationMessage) ? "Validating..." : ExpressionValidationMessage;
                var okText = "Expression is OK.";
                var newLineString = Environment.NewLine;
                var typeText = "Type: ";
                // A VariantType of Unknown shows the word "Unknown" instead of a display name.
                var dimensionVariantTypeGetDisplayName = CalculatedDimension?.VariantType != Core.Data.VariantType.Unknown ? CalculatedDimension.VariantType.GetDisplayName() : "Unknown";
                return okText + newLineString + typeText + dimensionVariantTypeGetDisplayName;
            }
        }

        public bool HasValidationErrorLocation => ExpressionValidationErrorLocation.HasValue;

        /// <summary>
        /// Set only by the queued validation. The setter raises HasValidationErrorLocation so
        /// bindings on that flag refresh.
        /// </summary>
        public (int StartIndex, int EndIndex)? ExpressionValidationErrorLocation
        {
            get => expressionValidationErrorLocation;
            private set
            {
                expressionValidationErrorLocation = value;
                RaisePropertyChanged(nameof(HasValidationErrorLocation));
            }
        }


        public string Error => ValidationMessage;

        /// <summary>
        /// IDataErrorInfo per-property error: returns the message for Name, Caption or Expression,
        /// and null for any other column name.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string result = null;
                if (columnName == nameof(Name))
                    result = NameValidationMessage;
                else if (columnName == nameof(Caption))
                    result = CaptionValidationMessage;
                else if (columnName == nameof(Expression))
                    result = ExpressionValidationMessage;
                return result;
            }
        }

        public Guid Id => calculatedDimension.Id;

        public bool IsSubscribedFromLibrary
        {
            get => isSubscribedFromLibrary;
            set
            {
                if (IsSubscribedFromLibrary != value)
                {
                    isSubscribedFromLibrary = value;
                    RaisePropertyChanged(nameof(IsSubscribedFromLibrary));
                }
            }
        }

        /// <summary>
        /// True when the flag now differs from the value read at construction. Toggling it away and
        /// back again leaves this false.
        /// </summary>
        public bool SubscriptionStatusChanged => wasOriginallySubscribed != isSubscribedFromLibrary;

        public ILibraryObject LibraryObject => calculatedDimension;



        public bool IsSelected { get; set; }


        public bool CanDelete
        {
            get => canDelete;
            set
            {
                if (canDelete != value)
                {
                    canDelete = value;
                    RaisePropertyChanged(() => CanDelete);
                }
            }
        }

        public bool SelectedCalcChangeUIUpdating { get; set; }

        /// <summary>
        /// SelectedCalcChangeUIUpdating is false only while CaretIndex change handlers run. It is
        /// set to true afterwards even if it was false before the change.
        /// </summary>
        public int CaretIndex
        {
            get => caretIndex;
            set
            {
                if (caretIndex != value)
                {
                    SelectedCalcChangeUIUpdating = false;
                    caretIndex = value;
                    RaisePropertyChanged(nameof(CaretIndex));
                    SelectedCalcChangeUIUpdating = true;
                }
            }
        }

        public RelayCommand InsertPlusSignCommand { get; private set; }

        public RelayCommand InsertMinusSignCommand { get; private set; }

        public RelayCommand InsertMultiplicationSignCommand { get; private set; }

        public RelayCommand InsertDivisionSignCommand { get; private set; }

        public RelayCommand InsertAmpersandCommand { get; private set; }

        public RelayCommand InsertLeftBracketCommand { get; private set; }

        public RelayCommand InsertRightBracketCommand { get; private set; }


        public void AddDimensionToExpression(Dimension dimension)
        {
            InsertAtCaret(dimension.UniqueName);
        }

        public void AddFunctionToExpression(CalculationFunctionViewModel function)
        {
            // Prefers Code over Name and appends an opening parenthesis, leaving the arguments and
            // the closing bracket to the user.
            InsertAtCaret((function.Code ?? function.Name) + @"(");
        }

        /// <summary>
        /// Inserts at the saved caret and moves the caret past the new text. Example: Expression
        /// "A+B", caret 1 and value "*" give "A*+B" and caret 2. A caret past the end appends the
        /// text instead. Setting Expression here also queues validation.
        /// </summary>
        public void InsertAtCaret(string value)
        {
            var caret = CaretIndex;
            Expression = caret <= Expression.Length ? Expression.Insert(caret, value) : Expression + value;
            CaretIndex = caret + value.Length;
        }


        public void RegenerateLibraryObjectId()
        {
            calculatedDimension.RegenerateLibraryObjectId();
        }

        /// <summary>
        /// Debounces expression validation by cancelling the previous source and creating a new one
        /// under the lock, then scheduling the check after ValidationTaskDelay. The continuation is
        /// registered with the token current at scheduling, so an edit within the delay cancels it
        /// before it runs.
        /// </summary>
        private void QueueExpressionValidationTask()
        {
            // Schedule validation task
            lock (syncRoot)
            {
                expressionValidationTaskTokenSource?.Cancel(false);
                expressionValidationTaskTokenSource = new CancellationTokenSource();
            }

            Task.Delay(ValidationTaskDelay)
                .ContinueWith(t =>
                {
                    lock (syncRoot)
                    {
                        if (!expressionValidationTaskTokenSource.Token.IsCancellationRequested)
                        {
                            // Reads the stored expression when the task runs, so the check uses
                            // the latest text and not the text present at scheduling.
                            var expression = calculatedDimension.DefaultExpression?.Expression;
                            if (!string.IsNullOrWhiteSpace(expression))
                            {
                                try
                                {
                                    var validationMessages = new CalculatedDimensionValidator(report, AllCalculatedDimensionsFunc())
                                        .ValidateExpression(calculatedDimension);

                                    var message = validationMessages.Select(m => m.Message)
                                        .JoinNonNullOrWhitespace(Environment.NewLine);
                                    // A blank joined message becomes null, which ParserFeedback
                                    // reports as a passed check.
                                    ExpressionValidationMessage = string.IsNullOrWhiteSpace(message) ? null : message;

                                    // Only parser exceptions that name a token supply the error
                                    // span, and the first such exception is used.
                                    var customException = validationMessages.Select(m => m.Exception)
                                        .OfType<DslParserException>()
                                        .Where(e => e.TokenName != null)
                                        .FirstOrDefault();
                                    ExpressionValidationErrorLocation = customException == null ? (ValueTuple<int, int>?)null : (customException.StartIndex, customException.EndIndex);
                                }
                                catch (Exception ex)
                                {
                                    IocContainer.Instance.Get<ILogger<CalculatedDimensionViewModel>>().LogDebug(ex, "Exception while parsing calculated dimension expression: {ExpressionNotEvaluated}.", expression, ex);
                                    // A thrown exception becomes the expression message, and the
                                    // error location keeps its previous value.
                                    ExpressionValidationMessage = ex.Message;
                                }
                            }
                            else
                            {
                                // A blank expression is not an error, so both the message and the
                                // location are cleared.
                                ExpressionValidationMessage = null;
                                ExpressionValidationErrorLocation = null;
                            }
                        }
                    }
                }, expressionValidationTaskTokenSource.Token);
        }

        /// <summary>
        /// Runs the name, caption and expression checks synchronously with one validator, without
        /// the delay or cancellation used while typing. Each field gets its messages joined by
        /// newlines, or null when there are none.
        /// </summary>
        public void Validate()
        {
            var expression = calculatedDimension.DefaultExpression?.Expression;
            try
            {
                var calculatedDimensionValidator = new CalculatedDimensionValidator(report, AllCalculatedDimensionsFunc());

                var validationMessages = calculatedDimensionValidator.ValidateName(calculatedDimension);
                NameValidationMessage = validationMessages.Any()
                    ? validationMessages.Select(m => m.Message).JoinNonNullOrWhitespace(Environment.NewLine)
                    : null;

                validationMessages = calculatedDimensionValidator.ValidateCaption(calculatedDimension);
                CaptionValidationMessage = validationMessages.Any()
                    ? validationMessages.Select(m => m.Message).JoinNonNullOrWhitespace(Environment.NewLine)
                    : null;

                // Blank expressions skip the validator and clear only the message.
                // ExpressionValidationErrorLocation is not touched here.
                if (string.IsNullOrWhiteSpace(expression))
                {
                    ExpressionValidationMessage = null;
                }
                else
                {
                    validationMessages = calculatedDimensionValidator.ValidateExpression(calculatedDimension);
                    ExpressionValidationMessage = validationMessages.Any()
                        ? validationMessages.Select(m => m.Message).JoinNonNullOrWhitespace(Environment.NewLine)
                        : null;
                }
            }
            catch (Exception ex)
            {
                IocContainer.Instance.Get<ILogger<CalculatedDimensionViewModel>>().LogDebug(ex, "Exception while validating calculated dimension named '{CalculatedDimensionName}' with expression {ExpressionNotEvaluated}.", CalculatedDimension.Name, expression, ex);
                // An exception from any of the checks is shown as the expression message. Name and
                // caption messages set before it keep their new values.
                ExpressionValidationMessage = ex.Message;
            }
        }
    }
}
