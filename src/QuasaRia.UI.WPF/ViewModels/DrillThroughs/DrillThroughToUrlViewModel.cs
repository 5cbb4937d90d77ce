/*
 * Backs an editor for the URL expression of a drill-through. It gathers the source report's
 * dimensions, fixed-date bucketing dimensions, variable members and text functions into lists of
 * insertable macros. Most macros carry display options whose example text is found by compiling
 * and evaluating the option against the report. AddToCommand takes the macro chosen in the view
 * and inserts its text into Expression at CaretIndex: as a new braced macro when the caret is
 * outside braces, or as a function wrapping the following call when the caret is inside one. The
 * lists are filled only in the constructor, which then raises change for the visibility properties
 * that depend on their counts.
 */
using QuasaRia.Core.Collections;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Bucketing.Dates;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.DrillThroughs.Urls;
using QuasaRia.Core.Olap.Reports.Plugins;
using QuasaRia.Core.Olap.Selections.Variables;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.Core.Validation;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.ViewModels.Generic;
using QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionTreeView;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace QuasaRia.UI.WPF.ViewModels.DrillThroughs
{
    public class DrillThroughToUrlViewModel : DrillThroughViewModel
    {
        /// <summary>
        /// One macro per dimension of the source report, ordered by caption; each has its own
        /// DisplayOptions list whose first entry is the "Select..." placeholder.
        /// </summary>
        public List<ParameterisingTextMacro> Dimensions { get; } = new List<ParameterisingTextMacro>();
        /// <summary>
        /// Text functions offered for insertion; unlike the other lists, these items have no
        /// DisplayOptions and carry a tooltip instead.
        /// </summary>
        public List<ParameterisingTextMacro> TextFunctionItems { get; } = new List<ParameterisingTextMacro>();
        /// <summary>
        /// Related-member variable members, plus one AsOfDate entry per as-of-date variable
        /// dimension; empty when the report has no variables plugin, which collapses ShowVariables.
        /// </summary>
        public List<ParameterisingTextMacro> VariableMembers { get; } = new List<ParameterisingTextMacro>();
        /// <summary>
        /// One BucketingDate entry per fixed-date bucketing dimension; empty when the report has no
        /// bucketing plugin.
        /// </summary>
        public List<ParameterisingTextMacro> BucketMembers { get; } = new List<ParameterisingTextMacro>();

        public DrillThroughToUrlViewModel(
            OlapReport sourceReport,
            DrillThroughToUrl drillThrough,
            IEnumerable<Dimension> sourceReportDimensions)
            : base(sourceReport, drillThrough, sourceReportDimensions)
        {
            string defaultClaim = new ClaimTypes().Unsecured;
            AddToCommand = new RelayCommand("Add To", defaultClaim, delegate (object p) { AddTo(p); });

            // Each option's example text is evaluated here, once, against SourceReport as it
            // stands at construction; nothing shown here refreshes it later.
            PopulateDimensions();
            PopulateBucketing();
            PopulateVariables();
            PopulateFunctions();

            // Both visibility properties are computed from list counts, so views that read them
            // before the lists were filled need this notice to update.
            RaisePropertyChanged(() => ShowVariables);
            RaisePropertyChanged(() => ShowBucketingMembers);
        }

        /// <summary>
        /// Casts the base's SelectedDrillThrough, so Expression works only while that is a
        /// DrillThroughToUrl; any other type makes the cast throw an InvalidCastException.
        /// </summary>
        private DrillThroughToUrl DrillThroughToUrl
        {
            get { return (DrillThroughToUrl)SelectedDrillThrough; }
        }

        /// <summary>
        /// Reads and writes the model's Expression directly, so typing in the view and
        /// InsertAtCaret both change the drill-through itself; change is raised only when the text
        /// actually differs.
        /// </summary>
        public string Expression
        {
            get { return DrillThroughToUrl.Expression; }
            set
            {
                if (DrillThroughToUrl.Expression != value)
                {
                    DrillThroughToUrl.Expression = value;
                    RaisePropertyChanged(() => Expression);
                }
            }
        }

        public bool HasSelectedAvailableDimension
        {
            get
            {
                return (selectedDimension != null);
            }
        }

        private DimensionViewModel selectedDimension;
        /// <summary>
        /// The setter also notifies HasSelectedAvailableDimension, which is derived from the same
        /// field and has no setter of its own.
        /// </summary>
        public DimensionViewModel SelectedDimension
        {
            get
            {
                return selectedDimension;
            }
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

        private int caretIndex;
        /// <summary>
        /// Cursor position in the expression, kept in step with the view; InsertAtCaret uses it as
        /// the insertion point and moves it past the inserted text. It isn't clamped, so it can
        /// exceed Expression's length.
        /// </summary>
        public int CaretIndex
        {
            get { return caretIndex; }
            set
            {
                if (caretIndex != value)
                {
                    caretIndex = value;
                    RaisePropertyChanged(() => CaretIndex);
                }
            }
        }

        public RelayCommand AddToCommand { get; private set; }

        /// <summary>
        /// Computed on every read from the list count, so the view sees a new value only when
        /// change is raised, as the constructor does.
        /// </summary>
        public Visibility ShowVariables
        {
            get
            {
                Visibility returnVisibility = Visibility.Collapsed;

                if (VariableMembers.Count() > 0)
                {
                    returnVisibility = Visibility.Visible;
                }

                return returnVisibility;
            }
        }

        public Visibility ShowBucketingMembers
        {
            get
            {
                Visibility returnVisibility = Visibility.Collapsed;

                if (BucketMembers.Count() > 0)
                {
                    returnVisibility = Visibility.Visible;
                }

                return returnVisibility;
            }
        }

        /// <summary>
        /// Validation is delegated to the drill-through model, checked against the source report.
        /// </summary>
        public override IEnumerable<ValidationMessage> Validate()
        {
            return SelectedDrillThrough.Validate(SourceReport);
        }

        /// <summary>
        /// Collects dimensions from non-empty selections other than variable selections, then from
        /// the across and down axes, into a UniqueList. A null caption gives an empty display text,
        /// while insertion always uses the unique name.
        /// </summary>
        private void PopulateDimensions()
        {
            UniqueList<Dimension> allValidDims = new UniqueList<Dimension>();
            IEnumerable<Core.Olap.Selections.ISelection> validSelections =
                SourceReport.Selections.SelectionsInOrder().Where(s => !s.IsEmpty);
            IEnumerable<VariableSelection> validVariableSelections =
                validSelections.OfType<VariableSelection>();

            foreach (Core.Olap.Selections.ISelection selection in validSelections.Except(validVariableSelections))
            {
                allValidDims.AddRange(selection.Dimensions);
            }
            allValidDims.AddRange(SourceReport.AcrossAxis.Dimensions);
            // Add all down axis dimensions except whitespace
            allValidDims.AddRange(SourceReport.DownAxis.Dimensions.Where(d => !(d is WhitespaceDimension)));

            foreach (Dimension dim in allValidDims.OrderBy(d => d.Caption))
            {
                List<ParameterisingTextMacro> dimensionDisplayOptions = AddDimensionAndListDisplayOptions(dim);

                Dimensions.Add(new ParameterisingTextMacro()
                {
                    DisplayText = dim.Caption ?? "",
                    InsertionText = dim.UniqueName,
                    DisplayOptions = dimensionDisplayOptions,
                    SelectedDisplayOption = dimensionDisplayOptions.FirstOrDefault(),
                    TemplateObj = dim
                });
            }
        }

        /// <summary>
        /// Offers only fixed-date dimensions implementing ICommonDateBucketingDimension. Display
        /// text uses the caption, but insertion text and display options use the unique name inside
        /// BucketingDate(...).
        /// </summary>
        private void PopulateBucketing()
        {
            BucketingPlugin bucketingPlugin = SourceReport.PluginManager.GetIfExists<BucketingPlugin>();
            if (bucketingPlugin != null)
            {
                foreach (ICommonDateBucketingDimension dimension in bucketingPlugin.Dimensions.OfType<ICommonDateBucketingDimension>().Where(d => d.IsFixedDate))
                {
                    List<ParameterisingTextMacro> memberDisplayOptions = AddAsOfDisplayOptions("BucketingDate(" + dimension.UniqueName + ")");

                    BucketMembers.Add(new ParameterisingTextMacro()
                    {
                        DisplayText = "BucketingDate(" + dimension.Caption + ")",
                        InsertionText = "BucketingDate(" + dimension.UniqueName + ")",
                        DisplayOptions = memberDisplayOptions,
                        SelectedDisplayOption = memberDisplayOptions.FirstOrDefault(),
                        TemplateObj = dimension
                    });
                }
            }
        }

        /// <summary>
        /// Walks every variable dimension from the plugin; only RelatedMemberVariableMember members
        /// get entries, inserted by unique name.
        /// </summary>
        private void PopulateVariables()
        {
            VariablesPlugin variablesPlugin = SourceReport.PluginManager.GetIfExists<VariablesPlugin>();
            if (variablesPlugin != null)
            {
                foreach (VariableDimension variableDimension in variablesPlugin.AllVariables())
                {
                    foreach (RelatedMemberVariableMember variableMember in variableDimension.Members.OfType<RelatedMemberVariableMember>())
                    {
                        List<ParameterisingTextMacro> memberDisplayOptions = AddVariableDisplayOptions(variableMember.UniqueName);

                        VariableMembers.Add(new ParameterisingTextMacro()
                        {
                            DisplayText = variableMember.Caption,
                            InsertionText = variableMember.UniqueName,
                            DisplayOptions = memberDisplayOptions,
                            SelectedDisplayOption = memberDisplayOptions.FirstOrDefault(),
                            TemplateObj = variableMember
                        });
                    }

                    // An as-of-date variable dimension adds one extra entry with empty display
                    // text whose insertion text is the fixed token AsOfDate.
                    if (variableDimension is AsOfDateVariableDimension)
                    {
                        List<ParameterisingTextMacro> memberDisplayOptions = AddAsOfDisplayOptions("AsOfDate");

                        VariableMembers.Add(new ParameterisingTextMacro()
                        {
                            DisplayText = string.Empty,
                            InsertionText = "AsOfDate",
                            DisplayOptions = memberDisplayOptions,
                            SelectedDisplayOption = memberDisplayOptions.FirstOrDefault(),
                            TemplateObj = variableDimension
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Entries insert an empty call such as "Encode()"; inside braces InsertAtCaret turns this
        /// into a wrapper around the call that follows the caret. Tooltips come from the
        /// descriptions of the matching DrillThroughToUrlToken values.
        /// </summary>
        private void PopulateFunctions()
        {
            TextFunctionItems.Add(
                 new ParameterisingTextMacro()
                 {
                     DisplayText = "Encode(text)",
                     InsertionText = "Encode()",
                     Tooltip = DrillThroughToUrlToken.Encode.ToDescription()
                 });

            TextFunctionItems.Add(
                new ParameterisingTextMacro()
                {
                    DisplayText = "Substring(text, start, len)",
                    InsertionText = "Substring()",
                    Tooltip = DrillThroughToUrlToken.Substring.ToDescription()
                });

        }

        /// <summary>
        /// Builds Select..., Item Name and Filter Item Name. Dimensions with captions also get Item
        /// Caption at index 2 and Filter Item Caption at the end, giving Select..., Item Name, Item
        /// Caption, Filter Item Name, Filter Item Caption.
        /// </summary>
        private List<ParameterisingTextMacro> AddDimensionAndListDisplayOptions(Dimension dim)
        {
            List<ParameterisingTextMacro> returnList = new List<ParameterisingTextMacro>()
            {
                new ParameterisingTextMacro(){ DisplayText = "Select...", InsertionText = string.Empty, ExampleText = " " },
                new ParameterisingTextMacro() { DisplayText = "Item Name", InsertionText = "Encode(Name(Value(" + dim.UniqueName + ")))",
                                                ExampleText = "The name or code of the item at the intersection drilled through on" },
                new ParameterisingTextMacro() { DisplayText = "Filter Item Name", InsertionText = "Encode(Name(Filter(" + dim.UniqueName + ")))" }
            };

            if (dim is IDimensionHasCodeAndCaption && ((IDimensionHasCodeAndCaption)dim).HasCaptions)
            {
                returnList.Insert(2, new ParameterisingTextMacro() { DisplayText = "Item Caption", InsertionText = "Encode(Caption(Value(" + dim.UniqueName + ")))",
                                                               ExampleText = "The caption of the item at the intersection drilled through on " });
                returnList.Add(new ParameterisingTextMacro() { DisplayText = "Filter Item Caption", InsertionText = "Encode(Caption(Filter(" + dim.UniqueName + ")))" });
            }

            // Select... has a single-space example and the Value options have fixed wording, so
            // only the Filter options reach BuildExampleText.
            foreach (ParameterisingTextMacro member in returnList)
            {
                if (string.IsNullOrEmpty(member.ExampleText))
                {
                    member.ExampleText = BuildExampleText("{" + member.InsertionText + "}");
                }
            }

            return returnList;
        }

        /// <summary>
        /// Compiles the option with a new evaluator on SourceReport and evaluates it against an
        /// empty OlapTuple. Any exception gives a fixed fallback message. A result longer than 60
        /// characters is cut to 60 plus " ...", so a 75-character result becomes 64 characters.
        /// </summary>
        private string BuildExampleText(string insertionText)
        {
            DrillThroughToUrlEvaluator evaluator = new DrillThroughToUrlEvaluator(SourceReport);
            string encodeString = "{Encode(";
            // Removes the outer Encode so the preview shows the plain value. For example,
            // "{Encode(Name(Filter(X)))}" becomes "{Name(Filter(X))}", because replacing ")}"
            // drops one closing bracket at the end.
            if (insertionText.StartsWith(encodeString) && insertionText.EndsWith(")}"))
            {
                insertionText = insertionText.Replace(encodeString, "{").Replace(")}", "}");
            }

            string returnString;
            try
            {
                evaluator.Compile(insertionText);
                returnString = evaluator.Evaluate(new OlapTuple());
            }
            catch
            {
                returnString = "(Example cannot be generated right now)";
            }

            if (returnString.Length > 60)
            {
                returnString = returnString.Substring(0, 60) + " ...";
            }

            return returnString;
        }

        /// <summary>
        /// Wraps the item text in Name and Caption calls, so "AsOfDate" becomes
        /// "Encode(Name(AsOfDate))". Every option is evaluated for its example, including
        /// Select..., which is evaluated as "{}".
        /// </summary>
        private List<ParameterisingTextMacro> AddAsOfDisplayOptions(string itemText)
        {
            List<ParameterisingTextMacro> returnList = new List<ParameterisingTextMacro>();
            returnList.Add(new ParameterisingTextMacro() { DisplayText = "Select...", InsertionText = string.Empty });
            returnList.Add(new ParameterisingTextMacro() { DisplayText = "Item Name", InsertionText = "Encode(Name(" + itemText + "))" });
            returnList.Add(new ParameterisingTextMacro() { DisplayText = "Item Caption", InsertionText = "Encode(Caption(" + itemText + "))" });

            foreach (ParameterisingTextMacro member in returnList)
            {
                member.ExampleText = BuildExampleText("{" + member.InsertionText + "}");
            }

            return returnList;
        }

        /// <summary>
        /// Builds the same three options as AddAsOfDisplayOptions, around a variable member's
        /// unique name.
        /// </summary>
        private List<ParameterisingTextMacro> AddVariableDisplayOptions(string itemText)
        {
            List<ParameterisingTextMacro> returnList = new List<ParameterisingTextMacro>();
            returnList.Add(new ParameterisingTextMacro() { DisplayText = "Select...", InsertionText = string.Empty });
            returnList.Add(new ParameterisingTextMacro() { DisplayText = "Item Name", InsertionText = "Encode(Name(" + itemText + "))" });
            returnList.Add(new ParameterisingTextMacro() { DisplayText = "Item Caption", InsertionText = "Encode(Caption(" + itemText + "))" });

            foreach (ParameterisingTextMacro member in returnList)
            {
                member.ExampleText = BuildExampleText("{" + member.InsertionText + "}");
            }

            return returnList;
        }

        /// <summary>
        /// Handler for AddToCommand. A null parameter is ignored, and any other non-macro parameter
        /// makes the cast throw. Only InsertionText is used, so a Select... option, whose insertion
        /// text is empty, inserts nothing.
        /// </summary>
        private void AddTo(object param)
        {
            if (param != null)
            {
                ParameterisingTextMacro parameterisingTextMacro = (ParameterisingTextMacro)param;
                InsertAtCaret(parameterisingTextMacro.InsertionText);
            }
        }

        /// <summary>
        /// Outside braces the value is added as "{value}". Inside braces, a function opens at the
        /// caret and its closing bracket goes after the next call, so the function wraps that call.
        /// </summary>
        private void InsertAtCaret(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                int cursorPosition = CaretIndex;

                string stringToInsertInto = Expression;
                if (stringToInsertInto == null)
                {
                    stringToInsertInto = string.Empty;
                }

                value = value.Replace("...", "");

                // This begins where the string is being inserted, and gets it ready to
                // check for macro status
                string tempString = stringToInsertInto;
                // With the caret beyond the end of the text, the whole expression counts as lying
                // before the caret.
                if (cursorPosition <= stringToInsertInto.Length)
                {
                    tempString = stringToInsertInto.Substring(0, cursorPosition);
                }
                // Reversing the text before the caret makes IndexOf find the brace nearest to the
                // caret's left.
                tempString = new string(tempString.Reverse().ToArray());

                int indexOfOpenSquiggle = tempString.IndexOf('{');
                int indexOfCloseSquiggle = tempString.IndexOf('}');

                // If we are not within braces, then we add braces
                bool pasteInMiddleOfExistingExpression = false;
                // The caret counts as inside when a '{' exists and no '}' is nearer. For "a{Name("
                // with the caret at the end, the reversed text is "(emaN{a": '{' is at 5 and there
                // is no '}', so it is inside. For "{X}a", '}' is at 1 and '{' at 3, so it is
                // outside.
                if (indexOfOpenSquiggle >= 0)
                {
                    pasteInMiddleOfExistingExpression = true;
                    if (indexOfCloseSquiggle >= 0)
                    {
                        pasteInMiddleOfExistingExpression = (indexOfOpenSquiggle < indexOfCloseSquiggle);
                    }
                }

                // Outside braces the value becomes a complete macro: "Encode()" is inserted as
                // "{Encode()}".
                if (!pasteInMiddleOfExistingExpression)
                {
                    value = "{" + value + "}";
                }
                else if (value.IndexOf("(") > 0)
                {
                    // We need to find the common ending bracket, so that we add the
                    // end part to the end of whatever text portion is currently being
                    // highlighted.

                    value = value.Replace(")", "");

                    // Inside braces, a value with '(' after its first character loses every ')'
                    // and becomes an opening call such as "Encode(". A value without such a '(' is
                    // inserted bare, with no braces.
                    int bracketDepth = 0;
                    bool foundFunctionMarkers = false;
                    int charIndex = cursorPosition;
                    // Scans right from the caret and stops at the first brace, or once bracket
                    // depth is back to zero after any bracket was seen, leaving charIndex just
                    // past the matching ')'. For "{Name(X)}" with the caret at 1, '(' at 5 and ')'
                    // at 7 bring the depth back to 0, so the scan stops at 8. When the caret is
                    // past the end, the loop never runs.
                    for (; charIndex < stringToInsertInto.Length; charIndex++)
                    {
                        if ((new char[] { '{', '}' }).Contains(stringToInsertInto[charIndex]) ||
                            ((bracketDepth <= 0) && foundFunctionMarkers))
                        {
                            break;
                        }
                        else if (stringToInsertInto[charIndex] == '(')
                        {
                            foundFunctionMarkers = true;
                            bracketDepth++;
                        }
                        else if (stringToInsertInto[charIndex] == ')')
                        {
                            foundFunctionMarkers = true;
                            bracketDepth--;
                        }
                    }

                    // Past the end, charIndex equals the caret and Insert would throw, so ')' is
                    // appended instead. The ')' goes in before the value so charIndex, taken from
                    // the unchanged text, still points to the right place; it is at or after the
                    // caret, so the caret stays valid.
                    if (cursorPosition <= stringToInsertInto.Length)
                    {
                        stringToInsertInto = stringToInsertInto.Insert(charIndex, ")");
                    }
                    else
                    {
                        stringToInsertInto = stringToInsertInto + ")";
                    }
                }


                // Continuing the example, "{Name(X)}" becomes "{Name(X))}" and then
                // "{Encode(Name(X))}".
                if (cursorPosition <= stringToInsertInto.Length)
                {
                    stringToInsertInto = stringToInsertInto.Insert(cursorPosition, value);
                }
                else
                {
                    stringToInsertInto = stringToInsertInto + value;
                }

                Expression = stringToInsertInto;
                // The caret moves past the inserted value, including any added braces but not the
                // separately placed ')'. In the example it goes from 1 to 8, which places it just
                // inside "Encode(".
                CaretIndex = cursorPosition + value.Length;
            }
        }
    }
}
