/*
 * Edits variable selections by picking members in the member selection modal. After a confirmed
 * pick, the runtime type of the selection chooses the handler: a related-member variable takes the
 * whole list, and a BOM part variable takes a single member. Each handler applies the pick through
 * the selections service and stores the errors. It also refreshes the modal's current members and
 * the expression text before the component re-renders.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Selections.Variables;
using QuasaRia.WebReader.Components.Helpers;
using QuasaRia.WebReader.Components.MemberSelection;
using Microsoft.AspNetCore.Components;

namespace QuasaRia.WebReader.Components.ReportFilters.VariableSelectionReportFilter;

public partial class VariableSelectionReportFilter
{
    [Parameter]
    [EditorRequired]
    public SelectionReportFilterViewModel ViewModel { get; set; }

    [Inject]
    private Web.Core.Reports.Selections.SelectionsService selectionsService { get; set; }

    [Inject]
    private MemberSelectionModalFactory MemberSelectionModalFactory { get; set; }

    private string InputValidationClass()
    {
        if (!ViewModel.IsValid)
        {
            return "text-danger";
        }

        return string.Empty;
    }

    private async Task OnSelectMembersClick()
    {
        var settings = ViewModel.SelectMembersSettings;
        var result = await MemberSelectionModalFactory.SelectMembersFromModal(settings);
        if (result.Confirmed)
        {
            var newMembers = result.SelectedMembers;
            if (ViewModel.Selection is RelatedMemberVariableSelection relatedMemberSelection)
            {
                HandleRelatedMemberVariableSelectionFilterChange(relatedMemberSelection, newMembers);
            }
            else if (ViewModel.Selection is BOMPartVariableSelection partVariableSelection)
            {
                HandleBOMPartVariableSelectionFilterChange(partVariableSelection, newMembers);
            }
            else
            {
                // Any other selection type throws once the modal is confirmed, so a new variable
                // type needs its own branch here.
                throw new NotImplementedException(ViewModel.Selection.GetType().FullName);
            }

            StateHasChanged();
        }
    }

    private void HandleRelatedMemberVariableSelectionFilterChange(RelatedMemberVariableSelection selection, System.Collections.Generic.IEnumerable<Member> newlySelectedMembers)
    {
        ViewModel.ValidationErrors = selectionsService.SetMembersForRelatedMemberVariable(selection, newlySelectedMembers);
        // The modal's current members are set from the picked list itself, not read back from the
        // selection.
        ViewModel.SelectMembersSettings.CurrentSelectedMembers = newlySelectedMembers;
        ViewModel.Expression = SelectionExpressionRenderer.GetExpression(selection);
    }

    private void HandleBOMPartVariableSelectionFilterChange(BOMPartVariableSelection selection, System.Collections.Generic.IEnumerable<Member> newlySelectedMembers)
    {
        // SingleOrDefault yields null when nothing was picked and throws InvalidOperationException
        // for more than one member, so this path relies on the modal returning at most one.
        var newMember = newlySelectedMembers.SingleOrDefault();
        var error = selectionsService.SetSelectedMemberForBOMPartVariableSelection(selection, newMember);
        // A null or empty error string counts as success and clears any earlier errors.
        if (!string.IsNullOrEmpty(error))
        {
            ViewModel.ValidationErrors = [error];
        }
        else
        {
            ViewModel.ValidationErrors = System.Linq.Enumerable.Empty<string>();
        }

        // This is stored even when newMember is null, which gives a one-element list holding null.
        ViewModel.SelectMembersSettings.CurrentSelectedMembers = [newMember];
        ViewModel.Expression = SelectionExpressionRenderer.GetExpression(selection);
    }
}
