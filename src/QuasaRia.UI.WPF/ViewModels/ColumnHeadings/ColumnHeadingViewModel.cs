/*
 * Edits the caption expression of a column heading and shows a live preview of it. SetReport must
 * be called first. It stores the report and the column, fills the pick lists of insertable macros
 * and example captions, and builds the header format view model. Every font, colour, alignment and
 * border getter reads through that format view model. Picked macros go through InsertAtCaret,
 * which wraps them in braces or nests them around an existing call. Each change to Expression
 * queues a delayed parse through CaptionsPlugin that updates the preview caption and the
 * validation message. The message reaches the UI through IDataErrorInfo and Validate. Save writes
 * only the formatting, and only after the format dialog was accepted.
 */
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.Columns.Headings;
using QuasaRia.Core.Olap.Reports.Formatting.Alignment;
using QuasaRia.Core.Olap.Reports.Formatting.Borders;
using QuasaRia.Core.Olap.Reports.Formatting.Columns;
using QuasaRia.Core.Olap.Reports.Formatting.Fonts;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Captions;
using QuasaRia.Core.Reports.Olap.Columns;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.Core.Validation;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.ViewModels.ColumnDetails;
using QuasaRia.UI.WPF.ViewModels.DataDictionary;
using QuasaRia.UI.WPF.ViewModels.Formatting.Columns;
using QuasaRia.UI.WPF.ViewModels.Generic;
using QuasaRia.UI.WPF.ViewModels.Messages;
using QuasaRia.UI.WPF.Views;
using QuasaRia.UI.WPF.Views.Formatting;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Logging;
using System.Threading.Tasks;
using System.Threading;

namespace QuasaRia.UI.WPF.ViewModels.ColumnHeadings
{
    public class ColumnHeadingViewModel : QuasaRiaViewModel, IDataErrorInfo
    {
        /// <summary>
        /// Milliseconds a queued expression parse waits before running; an edit made within that
        /// time cancels the earlier parse.
        /// </summary>
        private const int ValidationTaskDelay = 250;

        /// <summary>
        /// Preview text behind TextToDisplay; the delayed parse sets it to the processed caption,
        /// or to the raw expression when processing throws.
        /// </summary>
        protected OlapReport report;
        protected string columnCaption;
        /// <summary>
        /// Null or blank when the last completed parse succeeded; otherwise it holds the parse
        /// error shown to the user.
        /// </summary>
        protected string expressionValidationMessage;

        /// <summary>
        /// Serialises swapping the cancellation source with the running parse continuation, so a
        /// parse never overlaps a new queueing.
        /// </summary>
        private object syncRoot = new object();
        private CancellationTokenSource expressionValidationTaskTokenSource;
        private int caretIndex;
        private string expression;
        private bool advanced;
        private ColumnDefinition columnDefinition;
        private ColumnHeaderFormatViewModel columnHeaderFormatViewModel;
        /// <summary>
        /// Set once the format dialog is accepted; Save writes the header format back to the report
        /// only while this is true.
        /// </summary>
        private bool formatEdited;

        /// <summary>
        /// Holds only the Substring entry added in the constructor.
        /// </summary>
        public List<ParameterisingTextMacro> TextFunctionItems { get; } = new List<ParameterisingTextMacro>();

        /// <summary>
        /// One entry per member of a value column's tuple, added by SetReport with that member's
        /// display options.
        /// </summary>
        public List<ParameterisingTextMacro> MembersByDimension { get; } = new List<ParameterisingTextMacro>();

        /// <summary>
        /// Example captions built by SetReport; holds at most three, since an example whose
        /// processing throws is left out.
        /// </summary>
        public List<ParameterisingTextMacro> ExampleItems { get; } = new List<ParameterisingTextMacro>();

        public ColumnHeadingViewModel()
        {
            var claim = new ClaimTypes().Unsecured;

            // The commands all use the unsecured claim. AddTo receives the chosen macro as its
            // command parameter.
            this.AddToCommand = new RelayCommand("Add To", claim, (p) => this.AddTo(p));
            this.FormatCommand = new RelayCommand("Format", claim, (p) => this.EditFormat());
            this.ClearCommand = new RelayCommand("Clear", claim, (p) => this.Clear());

            // Display text shows the argument names, while the inserted text is the bare token
            // with empty parentheses for InsertAtCaret to fill.
            this.TextFunctionItems.Add(new ParameterisingTextMacro
            {
                DisplayText = ColumnHeadingToken.Substring.GetDisplayName() + " (text, start, len)",
                InsertionText = ColumnHeadingToken.Substring.GetValueAsText() + "()",
                Tooltip = ColumnHeadingToken.Substring.ToDescription()
            });
        }

        public string TextToDisplay
        {
            get { return this.columnCaption; }
        }

        public string FontFamily
        {
            // Like the other formatting getters below, this throws until SetReport has created
            // columnHeaderFormatViewModel.
            get { return this.columnHeaderFormatViewModel.FormatStyleViewModel.FormatStyle.Font.FontFace; }
        }

        public int? FontSize
        {
            get { return this.columnHeaderFormatViewModel.FormatStyleViewModel.FormatStyle.Font.FontSize; }
        }

        public string FontColorArgb
        {
            get { return this.columnHeaderFormatViewModel.FormatStyleViewModel.Font.FontColorArgb; }
        }

        public FontStyle? FontStyle
        {
            get { return this.columnHeaderFormatViewModel.FormatStyleViewModel.Font.FontStyle; }
        }

        public UnderlineType? UnderlineType
        {
            get { return this.columnHeaderFormatViewModel.FormatStyleViewModel.Font.UnderlineType; }
        }

        public Core.Olap.Reports.Formatting.Alignment.HorizontalAlignment? HorizontalAlignment
        {
            get { return this.columnHeaderFormatViewModel.FormatStyleViewModel.HorizontalAlignment; }
        }

        public Core.Olap.Reports.Formatting.Alignment.VerticalAlignment? VerticalAlignment
        {
            get { return this.columnHeaderFormatViewModel.FormatStyleViewModel.VerticalAlignment; }
        }

        public Border Borders
        {
            get { return this.columnHeaderFormatViewModel.FormatStyleViewModel.BorderViewModel.Border; }
        }

        public string BackColorArgb
        {
            // Falls back to opaque white when the format has no fill colour.
            get { return this.columnHeaderFormatViewModel.FormatStyleViewModel.FillColorArgb ?? "#FFFFFFFF"; }
        }

        public bool Advanced
        {
            get { return this.advanced; }
            // Raises and refreshes item visibility even when the value is unchanged. The display
            // options read this property back through their AdvancedItemModeFn delegates.
            set
            {
                this.advanced = value;
                this.UpdateVisibility();

                RaisePropertyChanged(() => this.Advanced);
            }
        }

        public string Expression
        {
            get { return this.expression; }
            // TextToDisplay is raised at once but still holds the previous caption. The queued
            // parse raises it again once the new expression has been processed.
            set
            {
                this.expression = value;

                this.QueueExpressionValidationTask();

                RaisePropertyChanged(() => this.Expression);
                RaisePropertyChanged(() => this.TextToDisplay);
            }
        }

        public string ValidationMessage
        {
            get { return this.GenerateValidationMessage(); }
        }

        public bool HasValidationErrors
        {
            get { return !string.IsNullOrWhiteSpace(this.ValidationMessage); }
        }

        public string ExpressionValidationMessage
        {
            get { return this.expressionValidationMessage; }
            // Also raises Expression so that WPF bindings on it query the indexer below again and
            // show or clear the error.
            set
            {
                if (value != this.expressionValidationMessage)
                {
                    this.expressionValidationMessage = value;

                    RaisePropertyChanged(() => this.ExpressionValidationMessage);
                    RaisePropertyChanged(() => this.ExpressionHasValidationErrors);

                    RaisePropertyChanged(() => this.ValidationMessage);
                    RaisePropertyChanged(() => this.HasValidationErrors);
                    RaisePropertyChanged(() => this.Expression);
                }
            }
        }

        public bool ExpressionHasValidationErrors
        {
            get
            {
                return !String.IsNullOrWhiteSpace(this.expressionValidationMessage);
            }
        }

        public string Error
        {
            get
            {
                return this.ValidationMessage;
            }
        }

        public int CaretIndex
        {
            get { return this.caretIndex; }
            set
            {
                if (this.caretIndex != value)
                {
                    this.caretIndex = value;
                    RaisePropertyChanged(() => this.CaretIndex);
                }
            }
        }

        /// <summary>
        /// IDataErrorInfo indexer: only the Expression property can carry an error; every other
        /// name yields null.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string result = null;

                if (columnName == "Expression")
                {
                    result = this.ExpressionValidationMessage;
                }

                return result;
            }
        }

        public RelayCommand AddToCommand { get; private set; }

        public RelayCommand FormatCommand { get; private set; }

        public RelayCommand ClearCommand { get; private set; }

        public bool HasExamples => this.ExampleItems.Any();

        /// <summary>
        /// Only report is checked, yet columnDefinition is dereferenced at once, so it must be
        /// non-null. The lists are not cleared, so a second call appends to MembersByDimension and
        /// ExampleItems.
        /// </summary>
        public void SetReport(OlapReport report, ColumnDefinition columnDefinition, Dictionary<OlapTuple, MemberCaption> memberCaptions)
        {
            Contract.RequiresNotNull(report, "report");

            this.report = report;
            this.columnDefinition = columnDefinition;

            if (columnDefinition.ColumnType == ColumnType.Value)
            {
                // Casts every tuple element to Member, so a value column's tuple is expected to
                // hold only members.
                foreach (Member subItem in columnDefinition.Tuple.Elements)
                {
                    var dimension = subItem.Dimension;
                    // Each dimension's first option is the empty "Select..." placeholder, which
                    // starts out selected.
                    var options = AddDisplayOptions(subItem, $"ColumnItem({dimension.UniqueName})");

                    this.MembersByDimension.Add(new ParameterisingTextMacro
                    {
                        DisplayText = dimension.Caption ?? "",
                        InsertionText = $"ColumnItem({dimension.UniqueName})",
                        DisplayOptions = options,
                        SelectedDisplayOption = options.First(),
                        TemplateObj = dimension
                    });
                }
            }

            var captions = new List<string>();

            // Examples are offered only when the variable-based caption is non-empty. The
            // name-based and pretty variants are then added too.
            var caption = CaptionsPlugin.CreateCaptionUsingVariables(columnDefinition.Tuple, memberCaptions);
            if (!string.IsNullOrEmpty(caption))
            {
                captions.Add(caption);
                captions.Add(CaptionsPlugin.CreateCaptionUsingVariableNames(columnDefinition.Tuple, memberCaptions));
                captions.Add(CaptionsPlugin.CreatePrettyCaptionUsingVariables(columnDefinition.Tuple, null, memberCaptions));
            }

            // Display text is the processed preview of each example. An example whose processing
            // throws is dropped without a message.
            foreach (var c in captions)
            {
                try
                {
                    this.ExampleItems.Add(new ParameterisingTextMacro()
                    {
                        DisplayText = CaptionsPlugin.ProcessReportMacro(c, report, columnDefinition.Tuple),
                        InsertionText = c
                    });
                }
                catch { }
            }

            //Header Formatting
            var format = report.Formatting.ColumnHeaderFormat(columnDefinition.Tuple) ?? new ColumnHeaderFormat { PlacementTuple = columnDefinition.Tuple };
            // Uses the report's existing header format for this tuple, or a new one placed on the
            // tuple, so Save can store it by placement.
            this.columnHeaderFormatViewModel = new ColumnHeaderFormatViewModel(format, report);

            //Update expression
            this.Update();
            // Puts the caret at the end of the loaded expression, or at 0 when there is none.
            this.CaretIndex = this.expression?.Length ?? 0;
        }

        public void InsertAtCaret(string value)
        {
            // Empty values, such as the "Select..." placeholder, are ignored.
            if (!string.IsNullOrEmpty(value))
            {
                var index = this.CaretIndex;

                var expression = this.Expression ?? string.Empty;
                // With the caret at the end of a non-empty expression, a line break is appended
                // first and the caret moves past it. For example, "abc" with the caret at 3
                // becomes "abc\r\n" with the caret at 5.
                if (expression.Length > 0 && index == expression.Length)
                {
                    expression += "\r\n";
                    index += 2;
                }

                string text = expression;
                if (index <= expression.Length)
                    text = expression.Substring(0, index);
                // Reverses the text before the caret so IndexOf finds the nearest '{' and '}' to
                // its left. The caret is inside a macro when a '{' is nearer than any '}'.
                text = new string(text.Reverse().ToArray());

                var o = text.IndexOf('{');
                var c = text.IndexOf('}');

                var insertParenthesis = false;
                if (o >= 0)
                {
                    insertParenthesis = true;
                    if (c >= 0)
                    {
                        insertParenthesis = o < c;
                    }
                }

                // Outside a macro, the value is wrapped in braces as a new macro.
                if (!insertParenthesis)
                {
                    value = "{" + value + "}";
                }
                else if (value.IndexOf("(") > 0)
                {
                    // Inside a macro, a value holding a call loses all its ')' characters. The
                    // scan then walks forward from the caret past the next balanced parenthesised
                    // group, stopping at any brace, and inserts one ')' there. This makes the new
                    // call wrap the call that follows the caret.
                    value = value.Replace(")", "");
                    var s = 0;
                    var f = false;
                    var i = index;
                    for (; i < expression.Length && ("{}".Contains(expression[i]) == false) && (s > 0 || !f); i++)
                    {
                        if (expression[i] == '(')
                        {
                            f = true;
                            s++;
                        }
                        else if (expression[i] == ')')
                        {
                            f = true;
                            s--;
                        }
                    }

                    // Example: "{Name(X)}" with the caret at 1 and "Substring()" gives the scan
                    // stopping at 8. ')' goes there, then "Substring(" at 1, giving
                    // "{Substring(Name(X))}".
                    if (index <= expression.Length)
                        expression = expression.Insert(i, ")");
                    else
                        expression += ")";
                }

                // A caret beyond the text's end appends the value instead of inserting it.
                if (index <= expression.Length)
                    expression = expression.Insert(index, value);
                else
                    expression += value;

                this.Expression = expression;
                // Leaves the caret just after the inserted value, 11 in the Substring example.
                // Setting Expression first queues a new parse.
                this.CaretIndex = index + value.Length;
            }
        }

        /// <summary>
        /// A blank expression is accepted only when the tuple contains a WhitespaceDimension
        /// element. Parse errors come from the last completed delayed parse, so a parse still
        /// queued is not reflected.
        /// </summary>
        public IEnumerable<ValidationMessage> Validate()
        {
            var messages = new List<ValidationMessage>();
            if (string.IsNullOrWhiteSpace(this.Expression) && !this.columnDefinition.Tuple.OfType<WhitespaceDimension>().Any())
            {
                messages.Add(new ValidationMessage { Level = ValidationLevel.Error, Message = "A blank caption is not allowed." });
            }

            if (this.HasValidationErrors)
            {
                messages.Add(new ValidationMessage { Level = ValidationLevel.Error, Message = "Please correct validation error." });
            }

            return messages.AsEnumerable();
        }

        /// <summary>
        /// Only re-raises notifications; it does not queue a new parse.
        /// </summary>
        public void Update()
        {
            RaisePropertyChanged(() => this.Expression);
            RaisePropertyChanged(() => this.TextToDisplay);
        }

        /// <summary>
        /// Persists formatting only; the expression is not written anywhere here.
        /// </summary>
        public void Save()
        {
            if (this.formatEdited)
            {
                report.Formatting.SavePlacedFormat((IHasPlacementTuple)this.columnHeaderFormatViewModel.Format);
            }
        }

        private void AddTo(object param)
        {
            if (param != null)
            {
                // The parameter must be a ParameterisingTextMacro, or the cast throws; null
                // parameters are ignored.
                var item = (ParameterisingTextMacro)param;
                InsertAtCaret(item.InsertionText);
            }
        }

        private void EditFormat()
        {
            // The dialog edits the same format view model this class reads from. On acceptance
            // that view model is saved and every formatting getter is raised so the preview
            // refreshes.
            System.Windows.Controls.UserControl view = IocContainer.Instance.Get<FormatView>();
            ((FormatView)view).Format = this.columnHeaderFormatViewModel;

            var uiFactory = IocContainer.Instance.Get<UIFactory>();
            if (uiFactory.ShowModalView(view, "Edit Formatting", 900, 600))
            {
                this.formatEdited = true;
                ((FormatView)view).Format.Save();

                RaisePropertyChanged(() => this.FontFamily);
                RaisePropertyChanged(() => this.FontSize);
                RaisePropertyChanged(() => this.FontStyle);
                RaisePropertyChanged(() => this.FontColorArgb);
                RaisePropertyChanged(() => this.BackColorArgb);
                RaisePropertyChanged(() => this.UnderlineType);
                RaisePropertyChanged(() => this.HorizontalAlignment);
                RaisePropertyChanged(() => this.VerticalAlignment);
                RaisePropertyChanged(() => this.Borders);
            }
        }

        private void Clear()
        {
            this.Expression = string.Empty;
            this.CaretIndex = 0;
        }

        /// <summary>
        /// Builds the insertable options for one column item. The options are a "Select..."
        /// placeholder, four item variants and two variable variants for
        /// RelatedMemberVariableMember. Each inserts a token applied to columnText, for example a
        /// token followed by "(ColumnItem(...))". Each option with text gets an ExampleText by
        /// processing it in braces against the stored report and tuple. An option whose processing
        /// throws keeps no example.
        /// </summary>
        private List<ParameterisingTextMacro> AddDisplayOptions(Member member,string columnText)
        {
            List<ParameterisingTextMacro> r = new List<ParameterisingTextMacro>();

            r.Add(new ParameterisingTextMacro
            {
                DisplayText = "Select...",
                InsertionText = string.Empty
            });

            r.Add(new ParameterisingTextMacro
            {
                DisplayText = "Item Caption",
                InsertionText = ColumnHeadingToken.Caption.GetValueAsText() + "(" + columnText + ")",
                AdvancedItemModeFn = () => this.Advanced
            });

            r.Add(new ParameterisingTextMacro
            {
                DisplayText = "Item Name",
                InsertionText = ColumnHeadingToken.Name.GetValueAsText() + "(" + columnText + ")",
                AdvancedItemModeFn = () => this.Advanced
            });

            r.Add(new ParameterisingTextMacro
            {
                DisplayText = "Item Name and Caption",
                InsertionText = ColumnHeadingToken.NameAndCaption.GetValueAsText() + "(" + columnText + ")",
                AdvancedItemModeFn = () => this.Advanced
            });

            r.Add(new ParameterisingTextMacro
            {
                DisplayText = "Field Name and Item Caption",
                InsertionText = ColumnHeadingToken.FieldAndItemCaptions.GetValueAsText() + "(" + columnText + ")",
                AdvancedItemModeFn = () => this.Advanced
            });

            if (member is RelatedMemberVariableMember)
            {                
                r.Add(new ParameterisingTextMacro
                {
                    DisplayText = "Variable Caption",
                    InsertionText = ColumnHeadingToken.VariableCaption.GetValueAsText() + "(" + columnText + ")",
                    AdvancedItemModeFn = () => this.Advanced
                });

                r.Add(new ParameterisingTextMacro
                {
                    DisplayText = "Variable Caption and Value",
                    InsertionText = ColumnHeadingToken.VariableCaptionAndValue.GetValueAsText() + "(" + columnText + ")",
                    AdvancedItemModeFn = () => this.Advanced
                });
            }

            // Runs after the stored report and column are set, because SetReport stores them
            // before calling this method.
            foreach (var item in r)
            {
                if (!string.IsNullOrEmpty(item.InsertionText))
                {
                    try
                    {
                        item.ExampleText = CaptionsPlugin.ProcessReportMacro("{" + item.InsertionText + "}", this.report, this.columnDefinition.Tuple);
                    }
                    catch { }
                }
            }

            return r;
        }

        /// <summary>
        /// Refreshes only the macro pick lists; ExampleItems have no advanced-mode visibility.
        /// </summary>
        private void UpdateVisibility()
        {
            this.UpdateVisibility(this.MembersByDimension);
            this.UpdateVisibility(this.TextFunctionItems);
        }

        private void UpdateVisibility(List<ParameterisingTextMacro> items)
        {
            foreach (var item in items)
            {
                item.UpdateVisibility();
            }
        }

        private string GenerateValidationMessage()
        {
            return this.expressionValidationMessage;
        }

        /// <summary>
        /// Debounces parsing: each call cancels the previous source and creates a new one. The
        /// delayed continuation runs only if no newer edit cancelled it before the delay ends.
        /// </summary>
        private void QueueExpressionValidationTask()
        {
            lock (syncRoot)
            {
                if (this.expressionValidationTaskTokenSource != null)
                {
                    this.expressionValidationTaskTokenSource.Cancel();
                }

                this.expressionValidationTaskTokenSource = new CancellationTokenSource();
            }

            Task.Delay(ValidationTaskDelay).ContinueWith(t =>
            {
                lock (syncRoot)
                {
                    // Checks the current source under the lock, so a parse whose source has been
                    // replaced by a later edit does nothing.
                    if (!this.expressionValidationTaskTokenSource.Token.IsCancellationRequested)
                    {
                        // Cleared first, then set again by the outcome. On success the caption
                        // becomes the processed text. On failure the raw expression is shown, the
                        // error is stored and it is logged at debug level.
                        this.ExpressionValidationMessage = null;

                        try
                        {
                            this.columnCaption = CaptionsPlugin.ProcessReportMacro(this.expression, report, this.columnDefinition.Tuple);
                            this.ExpressionValidationMessage = null;
                        }
                        catch (Exception ex)
                        {
                            this.columnCaption = this.expression;

                            this.ExpressionValidationMessage = "Could not parse column caption expression: " + this.expression + Environment.NewLine;
                            IocContainer.Instance.Get<IOldLogger>().Debug<ColumnHeadingViewModel>(this.ExpressionValidationMessage, ex);
                        }

                        // Raised from the continuation, after columnCaption has been updated
                        // either way.
                        RaisePropertyChanged(() => this.TextToDisplay);
                    }
                }
            }, this.expressionValidationTaskTokenSource.Token);
        }
    }
}
