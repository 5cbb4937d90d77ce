/*
 * Runs find-and-replace over the expression text of a calculation, using plain case-sensitive
 * substring matching. For a main expression, that is when ConditionalCalc is false,
 * SubItemsContainTextWarning also looks into the calculated member's conditional calculations.
 * Contains counts such a warning as a match, so the item is listed even when only its conditions
 * mention the text.
 */
using System.Linq;
using QuasaRia.Core.Olap.Reports.Calculations;

namespace QuasaRia.UI.WPF.Helpers.FindReplace
{
    public class ExpressionSearch : ISearchAndReplaceAction
    {
        public bool ConditionalCalc { get; internal set; }
        public ISearchableViewModel ViewModel { get; internal set; }

        public string SelectionText
        {
            get
            {
                return ConditionalCalc ? "Conditional Expression: " + ViewModel.Expression : "Expression: " + ViewModel.Expression;
            }
        }

        public bool Contains(string findText)
        {
            return ViewModel.Expression.Contains(findText) || !string.IsNullOrEmpty(this.SubItemsContainTextWarning(findText));
        }

        public void Replace(string findText, string replaceText)
        {
            // string.Replace changes every occurrence in the expression, not only the first.
            ViewModel.Expression = ViewModel.Expression.Replace(findText, replaceText);
        }

        public string SubItemsContainTextWarning(string searchText)
        {
            var warning = string.Empty;
            // Conditional expressions never warn. For a main expression, a condition member whose
            // code value string equals the search text exactly takes priority, so at most one
            // warning is returned.
            if (ConditionalCalc == false)
            {
                if(ViewModel.CalculatedMember.ConditionalCalculations.Any(cs => cs.Conditions.OfType<Core.Olap.Selections.SingleDimensionSelection>().Any(sds => sds.SelectedMembers.Any(sm => sm.CodeValue.GetValueAsString() == searchText))))
                    warning = "A condition for this item matches this text. Consider checking the Conditions.";

                if(string.IsNullOrEmpty(warning) && ViewModel.CalculatedMember.ConditionalCalculations.Any(cc => cc.Expression.Contains(searchText)))
                    warning = "A conditional calculation expression for this calculation includes this text. Consider checking the conditional expressions.";
            }

            return warning;
        }
    }

}
