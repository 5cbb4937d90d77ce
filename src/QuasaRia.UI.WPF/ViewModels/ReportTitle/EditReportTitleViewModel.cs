/*
 * Lets a user edit a report title expression and preview it. SetReport takes the title plugin from
 * the report and fills macro lists the user can insert: report tokens, dimensions in use, axis and
 * filter lists, fixed-date bucketing dates, variable members and ready-made examples. Each list
 * item carries display options whose example text is rendered through the plugin. Editing
 * Expression directly, or through AddTo and InsertAtCaret, queues a delayed validation; it sets
 * reportTitle and an error message that WPF reads through IDataErrorInfo. Save writes the macro,
 * enabled flag and format back to the plugin, and EditFormat edits the format in a modal dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using QuasaRia.Core.Collections;
using QuasaRia.Core.DSLs;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Bucketing;
using QuasaRia.Core.Olap.Elements.Dimensions.Bucketing.Dates;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Reports.Formatting.Title;
using QuasaRia.Core.Olap.Reports.Plugins;
using QuasaRia.Core.Olap.Reports.Title;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.Core.Validation;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.ViewModels.Formatting;
using QuasaRia.UI.WPF.ViewModels.Formatting.Title;
using QuasaRia.UI.WPF.ViewModels.Generic;
using QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionTreeView;
using QuasaRia.UI.WPF.Views.Formatting;

namespace QuasaRia.UI.WPF.ViewModels.ReportTitle
{
    public class EditReportTitleViewModel : ReportTitleViewModel, IDataErrorInfo
    {
        /// <summary>
        /// Lock shared by QueueExpressionValidationTask and its delayed continuation, so that
        /// swapping the token source and running a validation never overlap.
        /// </summary>
        private readonly object syncRoot = new object();
        /// <summary>
        /// Delay in milliseconds before a queued validation runs; a new edit within this window
        /// cancels the pending one, so fast typing triggers a single parse.
        /// </summary>
        private const int ValidationTaskDelay = 250;

        private DimensionViewModel selectedDimension;
        public bool HasSelectedAvailableDimension { get { return selectedDimension != null; } }

        /// <summary>
        /// The setter raises HasSelectedAvailableDimension as well, because that flag is derived
        /// from this field and has no notification of its own.
        /// </summary>
        public DimensionViewModel SelectedDimension
        {
            get => selectedDimension;

            set
            {
                if (selectedDimension != value)
                {
                    selectedDimension = value;
                    RaisePropertyChanged(() => SelectedDimension);
                    RaisePropertyChanged(() => HasSelectedAvailableDimension);
                }
            }
        }

        public ObservableCollection<DimensionViewModel> AvailableDimensions { get; } = new ObservableCollection<DimensionViewModel>();


        /// <summary>
        /// The constructor fills ReportItems and TextFunctionItems, and SetReport fills the rest;
        /// SetReport only appends to these lists and does not clear them first.
        /// </summary>
        public List<ParameterisingTextMacro> ReportItems { get; } = new List<ParameterisingTextMacro>();
        public List<ParameterisingTextMacro> Dimensions { get; } = new List<ParameterisingTextMacro>();
        public List<ParameterisingTextMacro> DimensionListItems { get; } = new List<ParameterisingTextMacro>();
        public List<ParameterisingTextMacro> TextFunctionItems { get; } = new List<ParameterisingTextMacro>();
        public List<ParameterisingTextMacro> VariableMembers { get; } = new List<ParameterisingTextMacro>();
        public List<ParameterisingTextMacro> BucketMembers { get; } = new List<ParameterisingTextMacro>();
        public List<ParameterisingTextMacro> ExampleItems { get; } = new List<ParameterisingTextMacro>();
        /// <summary>
        /// Set from the plugin in SetReport; Save may switch it on or off depending on how the
        /// expression changed since then.
        /// </summary>
        public bool EnableReportTitle { get; set; }

        protected string expressionValidationMessage;
        private CancellationTokenSource expressionValidationTaskTokenSource;
        /// <summary>
        /// Expression as loaded in SetReport; Save compares it with the current expression to
        /// decide whether to change EnableReportTitle.
        /// </summary>
        private string originalExpression;
        private bool advanced;
        private ReportTitlePlugin titlePlugin;

        private int caretIndex;
        /// <summary>
        /// The setter always raises and refreshes every macro list, because each item's
        /// AdvancedItemModeFn closure reads this property to decide its own visibility.
        /// </summary>
        public bool Advanced
        {
            get => advanced;
            set
            {
                advanced = value;
                UpdateVisibility();
                RaisePropertyChanged(() => Advanced);
            }
        }

        private string expression;
        /// <summary>
        /// Every set queues a validation, even when the value is unchanged, and raises
        /// TextToDisplay so the preview is re-read after the new text is stored.
        /// </summary>
        public string Expression
        {
            get => expression;
            set
            {
                expression = value;
                QueueExpressionValidationTask();
                RaisePropertyChanged(() => Expression);
                RaisePropertyChanged(() => TextToDisplay);
            }
        }

        public string ValidationMessage => GenerateValidationMessage();

        public bool HasValidationErrors => !string.IsNullOrWhiteSpace(ValidationMessage);

        /// <summary>
        /// Besides its own change, the setter raises Expression so WPF re-queries the
        /// IDataErrorInfo indexer for the Expression binding and shows or clears the error.
        /// </summary>
        public string ExpressionValidationMessage
        {
            get
            {
                return expressionValidationMessage;
            }
            set
            {
                if (value != expressionValidationMessage)
                {
                    expressionValidationMessage = value;
                    RaisePropertyChanged(() => ExpressionValidationMessage);
                    RaisePropertyChanged(() => ExpressionHasValidationErrors);
                    RaisePropertyChanged(() => ValidationMessage);
                    RaisePropertyChanged(() => HasValidationErrors);
                    RaisePropertyChanged(() => Expression);
                }
            }
        }

        public bool ExpressionHasValidationErrors => !string.IsNullOrWhiteSpace(expressionValidationMessage);

        public string Error => ValidationMessage;

        public int CaretIndex
        {
            get => caretIndex;

            set
            {
                if (caretIndex != value)
                {
                    caretIndex = value;
                    RaisePropertyChanged(() => CaretIndex);
                }
            }
        }

        /// <summary>
        /// IDataErrorInfo indexer: only the Expression column can report an error; any other column
        /// returns null, meaning no error.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string errorMessage = null;
                switch (columnName)
                {
                    case nameof(Expression):
                        errorMessage = ExpressionValidationMessage;
                        break;
                    default:
                        break;
                }
                return errorMessage;
            }
        }

        /// <summary>
        /// Shown whenever at least one variable member exists, whether or not Advanced is on.
        /// </summary>
        public Visibility ShowVariables
        {
            get
            {
                Visibility show = Visibility.Collapsed;
                if (VariableMembers.Count() > 0)
                {
                    show = Visibility.Visible;
                }
                return show;
            }
        }

        /// <summary>
        /// Unlike ShowVariables, it needs both Advanced mode and at least one bucketing member;
        /// UpdateVisibility raises it when Advanced changes.
        /// </summary>
        public Visibility ShowBucketingMembers
        {
            get
            {
                Visibility show = Visibility.Collapsed;
                if (Advanced && BucketMembers.Count() > 0)
                {
                    show = Visibility.Visible;
                }
                return show;
            }
        }

        public bool HasExamples => ExampleItems.Any();

        public RelayCommand AddToCommand { get; private set; }
        public RelayCommand FormatCommand { get; private set; }
        public RelayCommand ClearCommand { get; private set; }

        /// <summary>
        /// All three commands use the unsecured claim. ReportItems gets five fixed title tokens,
        /// and the Substring entry inserts its token followed by "()"; because that text contains
        /// "(", InsertAtCaret can wrap existing text with it when the caret is inside braces.
        /// </summary>
        public EditReportTitleViewModel()
            : base()
        {
            var unsecuredClaim = new ClaimTypes().Unsecured;
            AddToCommand = new RelayCommand("Add To", unsecuredClaim, p => AddTo(p));
            FormatCommand = new RelayCommand("Format", unsecuredClaim, p => EditFormat());
            ClearCommand = new RelayCommand("Clear", unsecuredClaim, p => Clear());

            ReportItems.Add(new ParameterisingTextMacro { DisplayText = TitleToken.ReportName.GetDisplayName(), InsertionText = TitleToken.ReportName.GetValueAsText(), Tooltip = TitleToken.ReportName.ToDescription() });
            ReportItems.Add(new ParameterisingTextMacro { DisplayText = TitleToken.ReportPath.GetDisplayName(), InsertionText = TitleToken.ReportPath.GetValueAsText(), Tooltip = TitleToken.ReportPath.ToDescription() });
            ReportItems.Add(new ParameterisingTextMacro { DisplayText = TitleToken.Date.GetDisplayName(), InsertionText = TitleToken.Date.GetValueAsText(), Tooltip = TitleToken.Date.ToDescription() });
            ReportItems.Add(new ParameterisingTextMacro { DisplayText = TitleToken.CurrentUser.GetDisplayName(), InsertionText = TitleToken.CurrentUser.GetValueAsText(), Tooltip = TitleToken.CurrentUser.ToDescription() });
            ReportItems.Add(new ParameterisingTextMacro { DisplayText = TitleToken.Now.GetDisplayName(), InsertionText = TitleToken.Now.GetValueAsText(), Tooltip = TitleToken.Now.ToDescription() });
            
            TextFunctionItems.Add(new ParameterisingTextMacro { DisplayText = TitleToken.Substring.GetDisplayName() + " (text, start, len)", InsertionText = TitleToken.Substring.GetValueAsText() + "()", Tooltip = TitleToken.Substring.ToDescription() });
        }

        /// <summary>
        /// base.SetReport runs first, because later steps read report. titlePlugin has to be
        /// assigned before any display options are built, since BuildExampleText renders each
        /// option through it.
        /// </summary>
        public override void SetReport(Core.Reports.Olap.OlapReport report)
        {
            base.SetReport(report);

            this.titlePlugin = report.PluginManager.Get<ReportTitlePlugin>();

            // Each dimension in use gets the full option list (Filter forms and variable forms).
            // Its first option is the "Select..." placeholder, so that placeholder is what starts
            // out selected.
            foreach (var dim in GetDimsInUse())
            {
                var opts = AddDimensionAndListDisplayOptions(dim.UniqueName, true, true);

                Dimensions.Add(new ParameterisingTextMacro
                {
                    DisplayText = dim.Caption ?? "",
                    InsertionText = dim.UniqueName,
                    DisplayOptions = opts,
                    SelectedDisplayOption = opts.FirstOrDefault(),
                    TemplateObj = dim
                });
            }

            // The five axis and filter tokens use their own token text as the item, so every
            // option has the form token(Filter(axis token)) or token(axis token).
            foreach (var item in new[] { TitleToken.AcrossAxis, TitleToken.DownAxis, TitleToken.Filter, TitleToken.AnyFiltered, TitleToken.OffGrid })
            {
                var opts = AddDimensionAndListDisplayOptions(item.GetValueAsText(), true, true);
                DimensionListItems.Add(new ParameterisingTextMacro
                {
                    DisplayText = item.GetDisplayName(),
                    InsertionText = item.GetValueAsText(),
                    Tooltip = item.ToDescription(),
                    DisplayOptions = opts,
                    SelectedDisplayOption = opts.FirstOrDefault(),
                    AdvancedItemModeFn = () => this.Advanced
                });
            }

            // GetIfExists may return null, so reports without bucketing skip this block. Only
            // dimensions whose IsFixedDate is true become BucketingDate(uniqueName) entries.
            var bucketingPlugin = report.PluginManager.GetIfExists<BucketingPlugin>();

            if (bucketingPlugin != null)
            {
                var fixedDateBucketingDimensions = bucketingPlugin.Dimensions.OfType<ICommonDateBucketingDimension>().Where(d => d.IsFixedDate == true);

                foreach (var dim in fixedDateBucketingDimensions)
                {
                    var opts = AddAsOfDisplayOptions("BucketingDate(" + dim.UniqueName + ")");

                    BucketMembers.Add(new ParameterisingTextMacro
                    {
                        DisplayText = "BucketingDate(" + dim.Caption + ")",
                        InsertionText = "BucketingDate(" + dim.UniqueName + ")",
                        DisplayOptions = opts,
                        SelectedDisplayOption = opts.FirstOrDefault(),
                        TemplateObj = dim,
                        AdvancedItemModeFn = () => this.Advanced
                    });
                }
            }

            var variablesPlugin = report.PluginManager.GetIfExists<VariablesPlugin>();

            if (variablesPlugin != null)
            {
                // For each variable dimension, every RelatedMemberVariableMember gets variable
                // display options. An AsOfDateVariableDimension also adds one "AsOfDate" entry
                // with empty display text; First() throws if that dimension has no members.
                foreach (var varDim in variablesPlugin.AllVariables())
                {
                    foreach (var relVarMember in varDim.Members.OfType<RelatedMemberVariableMember>())
                    {
                        var opts = AddVariableDisplayOptions(relVarMember.UniqueName);

                        VariableMembers.Add(new ParameterisingTextMacro
                        {
                            DisplayText = relVarMember.Caption,
                            InsertionText = relVarMember.UniqueName,
                            DisplayOptions = opts,
                            SelectedDisplayOption = opts.FirstOrDefault(),
                            TemplateObj = relVarMember,
                            AdvancedItemModeFn = () => this.Advanced
                        });
                    }

                    if (varDim is AsOfDateVariableDimension)
                    {
                        var asOfDateMember = varDim.Members.First();

                        var opts = AddAsOfDisplayOptions("AsOfDate");

                        VariableMembers.Add(new ParameterisingTextMacro
                        {
                            DisplayText = string.Empty,
                            InsertionText = "AsOfDate",
                            DisplayOptions = opts,
                            SelectedDisplayOption = opts.FirstOrDefault(),
                            TemplateObj = varDim,
                            AdvancedItemModeFn = () => this.Advanced
                        });
                    }
                }
            }

            // The view model edits the result of Clone(), or a new TitleFormat when the plugin has
            // none; Save later assigns the edited format back to the plugin.
            var fmt = titlePlugin.Format;
            var clonedFormat = (TitleFormat)fmt?.Clone() ?? new TitleFormat();
            TitleFormatViewModel = (TitleFormatViewModel)FormatViewModel.Create(clonedFormat, report);

            // Setting Expression queues the first validation, and originalExpression is captured
            // only after that. titlePlugin.Macro must not be null here, because IndexOf and later
            // expression.Length are called on it. Advanced is switched on when the macro already
            // contains the Text token.
            this.Expression = titlePlugin.Macro;
            originalExpression = this.Expression;
            if (this.expression.IndexOf(TitleToken.Text.GetValueAsText()) >= 0)
            {
                this.Advanced = true;
            }

            RaisePropertyChanged(() => ShowVariables);
            RaisePropertyChanged(() => ShowBucketingMembers);

            // Each example is rendered through BuildExampleText and kept only if the result is
            // non-empty, so examples that fail to process are dropped. With exactly one bucketing
            // dimension, one AsOfDate example joins this filtered list.
            var exampleValues = new List<string>
            {
                "{ ReportName } { Caption(Filter([Company])) } for { Caption(Filter([Period])) } { FieldAndItemCaptions(Filter([Year])) }",
                "{ ReportName() } for { FieldAndItemCaptions(Filter(OffGrid())) } by { Caption(DownAxis()) }",
                "{ Caption([Period].[CurrentPeriod]) } { Caption([Year].[CurrentYear]) } vs { Caption([Year].[PriorYear]) }",
                "{ VariableCaptionAndValue([Period].[CurrentPeriod]) } { VariableCaptionAndValue([Year].[CurrentYear]) } vs { VariableCaptionAndValue([Year].[PriorYear]) }"
            };

            if(bucketingPlugin != null && bucketingPlugin.Dimensions.Count() == 1)
            {
                exampleValues.Add("Aged Debt as of { Caption(AsOfDate(" + bucketingPlugin.Dimensions.First().UniqueName + ")) }");
            }

            foreach (var item in exampleValues)
            {
                var pti = new ParameterisingTextMacro { DisplayText = BuildExampleText(item ?? ""), InsertionText = item };
                if (!string.IsNullOrEmpty(pti.DisplayText))
                {
                    ExampleItems.Add(pti);
                }
            }

            // With more than one bucketing dimension, each gets its own example. Its caption is
            // the display text and it is not rendered, so it is added without the empty-result
            // check.
            if (bucketingPlugin != null && bucketingPlugin.Dimensions.Count() > 1)
            {
                foreach (var dim in bucketingPlugin.Dimensions)
                {
                    ExampleItems.Add(
                        new ParameterisingTextMacro
                        {
                            DisplayText = "Aged Debt as of " + dim.Caption,
                            InsertionText = "Aged Debt as of { Caption(AsOfDate(" + dim.UniqueName + ")) }"
                        });
                }
            }

            // Update reloads expression from the plugin macro and raises the formatting properties
            // for the view.
            Update();

            // Caret starts at the end, so the first insertion appends to the loaded expression.
            CaretIndex = expression.Length;

            this.EnableReportTitle = titlePlugin.Enabled;
        }

        /// <summary>
        /// Requires a selected dimension; HasSelectedAvailableDimension tells the view whether one
        /// is set.
        /// </summary>
        public void AddSelectedDimension()
        {
            string text = selectedDimension.Dimension.UniqueName;
            InsertAtCaret(text);
        }

        public void InsertAtCaret(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                int caret = this.CaretIndex;
                var existingTitle = this.Expression;

                // The placeholder title counts as empty, so an insertion replaces it instead of
                // being added to it.
                if (existingTitle == NoTitlePlaceholder)
                {
                    existingTitle = string.Empty;
                }

                value = value.Replace("...", "");

                // Takes the text left of the caret (or the whole text when the caret is past its
                // end) and reverses it. The first '{' and '}' found are then the braces nearest to
                // the caret on its left.
                var stringFromRight = existingTitle;
                if (caret <= existingTitle.Length)
                {
                    stringFromRight = existingTitle.Substring(0, caret);
                }
                stringFromRight = new String(stringFromRight.Reverse().ToArray());
                var indexOfOpenBracketFromCaret = stringFromRight.IndexOf('{');
                var indexOfCloseBracketFromCaret = stringFromRight.IndexOf('}');
                var bracketsAroundCaret = false;
                // The caret is inside braces when a '{' lies to its left and is nearer than any
                // '}'. Example: in "{A} x", with the caret at the end, '}' is nearer, so the value
                // is wrapped as "{value}".
                if (indexOfOpenBracketFromCaret >= 0)
                {
                    bracketsAroundCaret = true;
                    if (indexOfCloseBracketFromCaret >= 0)
                    {
                        bracketsAroundCaret = indexOfOpenBracketFromCaret < indexOfCloseBracketFromCaret;
                    }
                }

                if (!bracketsAroundCaret)
                {
                    value = "{" + value + "}";
                }
                else
                {
                    // Inside braces, a value with a function name before "(" becomes a wrapper:
                    // its ")" is removed here and re-inserted after the argument that follows the
                    // caret.
                    if (value.IndexOf("(") > 0)
                    {
                        //wrap current text in funtion, nest up to closing bracket
                        value = value.Replace(")", "");

                        var openBrackets = 0;
                        var hitAnyBrackets = false;
                        int j;
                        // Scans right from the caret. It stops at any brace, or as soon as
                        // parentheses balance after at least one was seen, so the whole next
                        // argument, including nested calls, is enclosed.
                        for (j = caret; j < existingTitle.Length; j += 1)
                        {
                            if ("{}".Contains(existingTitle[j]))
                                break;

                            if (openBrackets <= 0 && hitAnyBrackets)
                                break;

                            if (existingTitle[j] == '(')
                            {
                                hitAnyBrackets = true;
                                openBrackets += 1;
                            }
                            else if (existingTitle[j] == ')')
                            {
                                hitAnyBrackets = true;
                                openBrackets -= 1;
                            }
                        }

                        // j is never less than caret, so inserting ")" at j first leaves the caret
                        // position valid for the value insertion below. Example: "{[Year]}" with
                        // caret 1 and value "Caption()" gives ")" at 7, then "{Caption([Year])}".
                        if (caret <= existingTitle.Length)
                        {
                            existingTitle = existingTitle.Insert(j, ")");
                        }
                        else
                        {
                            existingTitle += ")";
                        }
                    }
                }

                if (caret <= existingTitle.Length)
                {
                    existingTitle = existingTitle.Insert(caret, value);
                }
                else
                {
                    existingTitle += value;
                }

                this.Expression = existingTitle;
                // The caret moves to just after the inserted text; after a wrapper insert it sits
                // before the wrapped argument.
                CaretIndex = caret + value.Length;
            }
        }

        /// <summary>
        /// Returns an empty list; expression errors are reported through
        /// ExpressionValidationMessage.
        /// </summary>
        public IEnumerable<ValidationMessage> Validate()
        {
            return new List<ValidationMessage>();
        }

        /// <summary>
        /// Does nothing until SetReport has set titlePlugin. It writes the field directly instead
        /// of using the setter, so no validation is queued and originalExpression is left
        /// unchanged.
        /// </summary>
        public override void Update()
        {
            if(this.titlePlugin != null)
            { 
            this.expression = titlePlugin.Macro;
            RaisePropertyChanged(() => Expression);
            RaisePropertyChanged(() => TextToDisplay);
            RaisePropertyChanged(() => FontFamily);
            RaisePropertyChanged(() => FontSize);
            RaisePropertyChanged(() => FontColorArgb);
            RaisePropertyChanged(() => BackColorArgb);
            RaisePropertyChanged(() => UnderlineType);
            RaisePropertyChanged(() => HorizontalAlignment);
            RaisePropertyChanged(() => VerticalAlignment);
            RaisePropertyChanged(() => Borders);
            }
        }

        /// <summary>
        /// Enabling follows the expression's change: empty to non-blank switches the title on, and
        /// non-empty to blank switches it off; otherwise the current EnableReportTitle is kept. The
        /// checks differ: an original of "   " counts as present, while a new "   " counts as
        /// blank.
        /// </summary>
        public void Save()
        {
            var exprNew = !string.IsNullOrWhiteSpace(this.expression);
            var exprOrig = !string.IsNullOrEmpty(this.originalExpression);
            if (!exprOrig && exprNew)
            {
                this.EnableReportTitle = true;
            }
            else if (exprOrig && !exprNew)
            {
                this.EnableReportTitle = false;
            }

            // The plugin is fetched from the report again before the macro, enabled flag and
            // format are written. The "as" cast stores null when the format view model's Format is
            // not a TitleFormat.
            titlePlugin = report.PluginManager.Get<ReportTitlePlugin>();
            titlePlugin.Macro = this.expression;
            titlePlugin.Enabled = this.EnableReportTitle;
            titlePlugin.Format = TitleFormatViewModel.Format as TitleFormat;
        }

        /// <summary>
        /// Shows the shared format view modally at 900 by 600. Only on OK is the format view model
        /// saved and the formatting properties raised, so the preview picks up the change.
        /// </summary>
        public void EditFormat()
        {
            var format = IocContainer.Instance.Get<FormatView>();
            format.Format = TitleFormatViewModel;

            var ok = IocContainer.Instance.Get<UIFactory>().ShowModalView(format, "Edit Formatting", 900, 600, false);
            if (ok)
            {
                TitleFormatViewModel.Save();

                RaisePropertyChanged(() => FontFamily);
                RaisePropertyChanged(() => FontSize);
                RaisePropertyChanged(() => FontStyle);
                RaisePropertyChanged(() => FontColorArgb);
                RaisePropertyChanged(() => BackColorArgb);
                RaisePropertyChanged(() => UnderlineType);
                RaisePropertyChanged(() => HorizontalAlignment);
                RaisePropertyChanged(() => VerticalAlignment);
                RaisePropertyChanged(() => Borders);
            }
        }

        /// <summary>
        /// A null parameter is ignored; any other parameter must be a ParameterisingTextMacro, or
        /// the cast throws.
        /// </summary>
        private void AddTo(object param)
        {
            if (param != null)
            {
                var ptm = (ParameterisingTextMacro)param;
                InsertAtCaret(ptm.InsertionText);
            }
        }

        /// <summary>
        /// Setting Expression to empty also queues a validation of the empty text.
        /// </summary>
        private void Clear()
        {
            Expression = string.Empty;
            CaretIndex = 0;
        }

        /// <summary>
        /// Builds the option list for a dimension or axis item: the "Select..." placeholder first,
        /// then the Filter-wrapped forms the flags allow, then three direct forms on the item. Each
        /// option's ExampleText is that insertion text rendered inside braces; the placeholder's is
        /// left empty.
        /// </summary>
        private List<ParameterisingTextMacro> AddDimensionAndListDisplayOptions(string itemText, bool incFieldNames, bool incVariables)
        {
            var list = new List<ParameterisingTextMacro>();
            list.Add(new ParameterisingTextMacro { DisplayText = "Select...", InsertionText = string.Empty });
            
            if (incFieldNames)
            {
                list.Add(new ParameterisingTextMacro { DisplayText = "Item Captions", InsertionText = TitleToken.Caption.GetValueAsText() + "(Filter(" + itemText + "))", AdvancedItemModeFn = () => this.Advanced });
                list.Add(new ParameterisingTextMacro { DisplayText = "Item Names", InsertionText = TitleToken.Name.GetValueAsText() + "(Filter(" + itemText + "))", AdvancedItemModeFn = () => this.Advanced });
                list.Add(new ParameterisingTextMacro { DisplayText = "Item Names and Captions", InsertionText = TitleToken.NameAndCaption.GetValueAsText() + "(Filter(" + itemText + "))", AdvancedItemModeFn = () => this.Advanced });
                list.Add(new ParameterisingTextMacro { DisplayText = "Field Name and Item Captions", InsertionText = TitleToken.FieldAndItemCaptions.GetValueAsText() + "(Filter(" + itemText + "))", AdvancedItemModeFn = () => this.Advanced });
            }

            if (incVariables)
            {
                list.Add(new ParameterisingTextMacro { DisplayText = "Variable Captions", InsertionText = TitleToken.VariableCaption.GetValueAsText() + "(Filter(" + itemText + "))", AdvancedItemModeFn = () => this.Advanced });
                list.Add(new ParameterisingTextMacro { DisplayText = "Variable Captions and Values", InsertionText = TitleToken.VariableCaptionAndValue.GetValueAsText() + "(Filter(" + itemText + "))", AdvancedItemModeFn = () => this.Advanced });
            }


            list.Add(new ParameterisingTextMacro { DisplayText = "Field Caption", InsertionText = TitleToken.Caption.GetValueAsText() + "(" + itemText + ")", AdvancedItemModeFn = () => this.Advanced });
            list.Add(new ParameterisingTextMacro { DisplayText = "Field Name", InsertionText = TitleToken.Name.GetValueAsText() + "(" + itemText + ")", AdvancedItemModeFn = () => this.Advanced });
            list.Add(new ParameterisingTextMacro { DisplayText = "Field Name and Caption", InsertionText = TitleToken.NameAndCaption.GetValueAsText() + "(" + itemText + ")", AdvancedItemModeFn = () => this.Advanced });

            foreach (var i in list)
            {
                if (string.IsNullOrEmpty(i.InsertionText))
                {
                    i.ExampleText = string.Empty;
                }
                else
                {
                    i.ExampleText = BuildExampleText("{" + i.InsertionText + "}");
                }
            }

            return list;
        }

        /// <summary>
        /// Variable options apply tokens to the member directly, with no Filter wrapping. Unlike
        /// the dimension list, the placeholder is also rendered here, from "{}".
        /// </summary>
        private List<ParameterisingTextMacro> AddVariableDisplayOptions(string itemText)
        {
            var list = new List<ParameterisingTextMacro>();
            list.Add(new ParameterisingTextMacro { DisplayText = "Select...", InsertionText = string.Empty });

            list.Add(new ParameterisingTextMacro { DisplayText = "Item Caption", InsertionText = TitleToken.Caption.GetValueAsText() + "(" + itemText + ")", AdvancedItemModeFn = () => this.Advanced });
            list.Add(new ParameterisingTextMacro { DisplayText = "Item Name", InsertionText = TitleToken.Name.GetValueAsText() + "(" + itemText + ")", AdvancedItemModeFn = () => this.Advanced });
            list.Add(new ParameterisingTextMacro { DisplayText = "Item Name and Caption", InsertionText = TitleToken.NameAndCaption.GetValueAsText() + "(" + itemText + ")", AdvancedItemModeFn = () => this.Advanced });

            list.Add(new ParameterisingTextMacro { DisplayText = "Variable Caption", InsertionText = TitleToken.VariableCaption.GetValueAsText() + "(" + itemText + ")", AdvancedItemModeFn = () => this.Advanced });
            list.Add(new ParameterisingTextMacro { DisplayText = "Variable Caption and Value", InsertionText = TitleToken.VariableCaptionAndValue.GetValueAsText() + "(" + itemText + ")", AdvancedItemModeFn = () => this.Advanced });

            foreach (var i in list)
            {
                i.ExampleText = BuildExampleText("{" + i.InsertionText + "}");
            }
            return list;
        }
        /// <summary>
        /// As-of options offer only the caption and field-and-item-caption forms, each applied
        /// directly to the item text.
        /// </summary>
        private List<ParameterisingTextMacro> AddAsOfDisplayOptions(string itemText)
        {
            var list = new List<ParameterisingTextMacro>();
            list.Add(new ParameterisingTextMacro { DisplayText = "Select...", InsertionText = string.Empty });

            list.Add(new ParameterisingTextMacro { DisplayText = "Item Caption", InsertionText = TitleToken.Caption.GetValueAsText() + "(" + itemText + ")", AdvancedItemModeFn = () => this.Advanced });
            list.Add(new ParameterisingTextMacro { DisplayText = "Field Name and Item Caption", InsertionText = TitleToken.FieldAndItemCaptions.GetValueAsText() + "(" + itemText + ")", AdvancedItemModeFn = () => this.Advanced });

            foreach (var i in list)
            {
                i.ExampleText = BuildExampleText("{" + i.InsertionText + "}");
            }
            return list;
        }

        /// <summary>
        /// Called from the Advanced setter, because each item's visibility depends on Advanced
        /// through its AdvancedItemModeFn.
        /// </summary>
        private void UpdateVisibility()
        {
            RaisePropertyChanged(() => ShowBucketingMembers);

            UpdateVisibility(this.ReportItems); 
            UpdateVisibility(Dimensions);
            UpdateVisibility(DimensionListItems);
            UpdateVisibility(TextFunctionItems);
            UpdateVisibility(VariableMembers);
            UpdateVisibility(BucketMembers);
        }

        private void UpdateVisibility(List<ParameterisingTextMacro> items)
        {
            foreach (var item in items)
            {
                item.UpdateVisibility();
            }
        }

        /// <summary>
        /// Renders text through the plugin without the flag used for validation. Results longer
        /// than 60 characters are cut: a 75-character result becomes its first 60 characters
        /// followed by " ...". Any exception is swallowed, so failures give the initial empty
        /// string.
        /// </summary>
        private string BuildExampleText(string insertionText)
        {
            var value = string.Empty;
            try
            {
                value = this.titlePlugin.ProcessReportMacro(insertionText, false);
                if (value.Length > 60)
                {
                    value = value.Substring(0, 60) + " ...";
                }
            }
            catch
            {
            }
            return value;
        }

        /// <summary>
        /// Collects dimensions from non-empty selections that are not variable selections, from the
        /// across axis, and from the down axis without whitespace dimensions, then orders them by
        /// caption.
        /// </summary>
        private IEnumerable<Dimension> GetDimsInUse()
        {
            var dims = new UniqueList<Dimension>();

            var sels = report.Selections.SelectionsInOrder().Where(s => !s.IsEmpty);

            var varSels = sels.OfType<Core.Olap.Selections.Variables.VariableSelection>();
            var nonVarSels = sels.Except(varSels);

            foreach (var sel in nonVarSels)
            {
                dims.AddRange(sel.Dimensions);
            }

            dims.AddRange(report.AcrossAxis.Dimensions);

            dims.AddRange(report.DownAxis.Dimensions.Where(d => !(d is WhitespaceDimension)));

            return dims.OrderBy(d => d.Caption).AsEnumerable();
        }

        #region Validation

        private string GenerateValidationMessage()
        {
            return expressionValidationMessage;
        }

        /// <summary>
        /// Cancels any pending validation and installs a new token source under the lock. The
        /// continuation gets the new token, so cancelling it before the delay ends stops the
        /// continuation from running.
        /// </summary>
        private void QueueExpressionValidationTask()
        {
            lock (syncRoot)
            {
                if (expressionValidationTaskTokenSource != null)
                    expressionValidationTaskTokenSource.Cancel(false);

                expressionValidationTaskTokenSource = new CancellationTokenSource();
            }

            Task.Delay(ValidationTaskDelay)
                .ContinueWith((t) =>
                {
                    lock (syncRoot)
                    {
                        // Re-checks cancellation under the lock against the current token source.
                        // The continuation reads this.expression when it runs, so it validates the
                        // latest text rather than the text at queue time.
                        if (!expressionValidationTaskTokenSource.Token.IsCancellationRequested)
                        {
                            // The message is cleared first. On success reportTitle holds the
                            // processed title; on failure it falls back to the raw expression so
                            // the preview still shows something.
                            ExpressionValidationMessage = null;
                            try
                            {
                                this.reportTitle = titlePlugin.ProcessReportMacro(this.expression, true);
                                ExpressionValidationMessage = null;
                            }
                            catch (Exception ex)
                            {
                                this.reportTitle = this.expression;

                                // The message always names the failing expression; only a
                                // DslParserException adds its own message. The result is logged at
                                // debug level.
                                ExpressionValidationMessage = "Could not parse report title expression: " + this.expression + Environment.NewLine;
                                if (ex is DslParserException)
                                {
                                    ExpressionValidationMessage += ex.Message;
                                }
                                   
                                IocContainer.Instance.Get<IOldLogger>().Debug<ReportTitleViewModel>(ExpressionValidationMessage, ex);
                            }

                            // Raised after either outcome so the preview shows the new
                            // reportTitle.
                            RaisePropertyChanged(() => TextToDisplay);
                        }
                    }
                }, expressionValidationTaskTokenSource.Token);
        }




        #endregion
    }
}
