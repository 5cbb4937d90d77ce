/*
 * View model for one editable report filter. It wraps a single-dimension selection and picks the
 * component type that renders it from the selection's runtime type. The only component parameter
 * it passes is itself, under "ViewModel". The caption and tooltip come from the selection's
 * dimension. Expression and Negate are copied from the selection once, at construction, and can
 * then be edited independently of it. ValidationErrors drives IsValid and the HTML error text.
 */
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Olap.Selections.Variables;
using QuasaRia.SharedClientServices.MemberSelection;
using Microsoft.AspNetCore.Components;
using QuasaRia.WebReader.Components.Helpers;
using QuasaRia.WebReader.Components.ReportFilters.AsOfDateVariableSelectionReportFilter;
using QuasaRia.WebReader.Components.ReportFilters.BucketingFixedDateVariableSelectionReportFilter;
using QuasaRia.WebReader.Components.ReportFilters.NotImplementedReportFilter;
using QuasaRia.WebReader.Components.ReportFilters.SingleDimensionSelectionReportFilter;
using QuasaRia.WebReader.Components.ReportFilters.VariableSelectionReportFilter;

namespace QuasaRia.WebReader.Components.ReportFilters
{
    public class SelectionReportFilterViewModel
    {
        /// <summary>
        /// Defaults to true. The factory overwrites it with the selection's own Visible flag.
        /// </summary>
        public bool Visible { get; set; } = true;
        public ISelectionHasSingleDimension Selection { get; }
        public Type ComponentType { get; }
        public Dictionary<string, object> ComponentParameters { get; }
        public string Caption { get; }
        public string Tooltip { get; }
        public SelectMembersSettings SelectMembersSettings { get; }
        /// <summary>
        /// Rendered from the selection once, in the constructor. Later edits to this property are
        /// not written back to Selection here.
        /// </summary>
        public string Expression { get; set; }
        public bool Negate { get; set; }
        public IEnumerable<string> ValidationErrors { get; set; }

        public bool IsValid => !ValidationErrors.Any();

        public SelectionReportFilterViewModel(ISelectionHasSingleDimension selection, SelectMembersSettings selectMembersSettings)
        {
            Selection = selection;
            ComponentType = ReportFilterComponentType(selection);
            ComponentParameters = ReportFilterComponentParameters();
            Negate = selection.Negate;
            Expression = SelectionExpressionRenderer.GetExpression(selection);
            Tooltip = Selection.Dimension.UniqueName;
            Caption = Selection.Dimension.Caption;
            // Starts empty, so a newly built filter counts as valid until errors are assigned.
            ValidationErrors = new List<string>();
            SelectMembersSettings = selectMembersSettings;
        }

        /// <summary>
        /// Each message is HTML-encoded before joining, so only the separators are markup. For
        /// example, the errors "a&lt;b" and "c" render as a&amp;lt;b&lt;br /&gt;c.
        /// </summary>
        public MarkupString ValidationErrorsWeb => new MarkupString(string.Join("<br />", ValidationErrors.Select(System.Net.WebUtility.HtmlEncode)));

        /// <summary>
        /// Checks run in order and the first match wins. Related member variables and BOM part
        /// variables share VariableSelectionReportFilter, and any unmatched type gets
        /// NotImplementedReportFilter.
        /// </summary>
        private static Type ReportFilterComponentType(ISelectionHasSingleDimension selection)
        {
            if (selection is SingleDimensionSelection)
            {
                return typeof(SingleDimensionSelectionReportFilter.SingleDimensionSelectionReportFilter);
            }

            if (selection is AsOfDateVariableSelection)
            {
                return typeof(AsOfDateVariableSelectionReportFilter.AsOfDateVariableSelectionReportFilter);
            }
        
            if (selection is RelatedMemberVariableSelection)
            {
                return typeof(VariableSelectionReportFilter.VariableSelectionReportFilter);
            }

            if (selection is BucketingFixedDateVariableSelection)
            {
                return typeof(BucketingFixedDateVariableSelectionReportFilter.BucketingFixedDateVariableSelectionReportFilter);
            }
        
            if (selection is BOMPartVariableSelection)
            {
                return typeof(VariableSelectionReportFilter.VariableSelectionReportFilter);
            }

            return typeof(NotImplementedReportFilter.NotImplementedReportFilter);
        }

        private Dictionary<string, object> ReportFilterComponentParameters()
        {
            // Every component type receives the same single parameter: this instance under the key
            // "ViewModel".
            return new Dictionary<string, object>() { { "ViewModel", this } };
        }
    }
}
