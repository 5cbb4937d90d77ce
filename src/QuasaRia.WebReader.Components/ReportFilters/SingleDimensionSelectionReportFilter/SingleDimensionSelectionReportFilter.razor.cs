/*
 * Edits a filter made of a list of members on one dimension, either by typing an expression or by
 * picking members in a modal. The equality toggle, the clear button, typing and a confirmed pick
 * all end in HandleSelectionFilterChange. That method first copies the negate flag onto the
 * selection. It then applies the change through the selections service, keeps the errors, and
 * rebuilds both the expression text and the modal's current members from the selection, so the two
 * inputs show the same state.
 */
using System;
using System.Threading.Tasks;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Web.Core.Reports.Selections;
using QuasaRia.WebReader.Components.MemberSelection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace QuasaRia.WebReader.Components.ReportFilters.SingleDimensionSelectionReportFilter;

/// <summary>
/// Report filter for editing selections that are a list of members for a single dimension.
/// </summary>
public partial class SingleDimensionSelectionReportFilter
{
    private const string EqualsIcon = "fa-solid fa-equals";
    private const string NotEqualsIcon = "fa-solid fa-not-equal";

    [Parameter]
    [EditorRequired]
    public SelectionReportFilterViewModel ViewModel { get; set; }

    [CascadingParameter]
    public Themes.ThemeViewModel ThemeViewModel { get; set; }

    [Inject]
    private SelectionsService selectionsService { get; set; }

    [Inject]
    private MemberSelectionModalFactory MemberSelectionModalFactory { get; set; }

    private void ToggleEquality()
    {
        // Toggling re-parses the current expression, so the new negation is applied together with
        // the text as it stands.
        ViewModel.Negate = !ViewModel.Negate;
        FilterExpressionChanged();
    }

    private void OnClearClick()
    {
        // Clearing resets both the text and the negation; the empty expression is then parsed like
        // any typed input.
        ViewModel.Expression = string.Empty;
        ViewModel.Negate = false;
        FilterExpressionChanged();
    }

    private void OnInputChange(ChangeEventArgs changeEventArgs)
    {
        ViewModel.Expression = changeEventArgs.Value?.ToString() ?? string.Empty;
        FilterExpressionChanged();
    }

    private async Task OnSelectMembersClick()
    {
        var settings = ViewModel.SelectMembersSettings;
        var result = await MemberSelectionModalFactory.SelectMembersFromModal(settings);
        // A cancelled modal leaves the selection unchanged.
        if (result.Confirmed)
        {
            var newMembers = result.SelectedMembers;
            FilterSelectedMembersChanged(newMembers);
        }
    }

    private string InputValidationClass()
    {
        if (!ViewModel.IsValid)
        {
            return "text-danger";
        }

        return string.Empty;
    }

    private string GetEqualityToggleIcon()
    {
        return ViewModel.Negate ? NotEqualsIcon : EqualsIcon;
    }
    
    private string GetClearFilterIcon()
    {
        // The clear icon depends on the cascaded theme, so ThemeViewModel must be supplied when
        // this renders.
        return ThemeViewModel.IsPritenex ? "las la-broom" : "fa-solid fa-xmark";
    }

    private void FilterExpressionChanged()
    {
        HandleSelectionFilterChange(ReportFilterChangeType.FromExpression, null);
    }

    private void FilterSelectedMembersChanged(System.Collections.Generic.IEnumerable<Member> newlySelectedMembers)
    {
        HandleSelectionFilterChange(ReportFilterChangeType.FromMemberSelection, newlySelectedMembers);
    }

    private void HandleSelectionFilterChange(ReportFilterChangeType changeType, System.Collections.Generic.IEnumerable<Member>? newlySelectedMembers)
    {
        // This is an unchecked cast, so the selection must be a SingleDimensionSelection. Negate
        // is set before the members change, so both paths carry it.
        var benchmarkDimSel = (SingleDimensionSelection)ViewModel.Selection;
        benchmarkDimSel.Negate = ViewModel.Negate;

        switch (changeType)
        {
            case ReportFilterChangeType.FromExpression:
                ViewModel.ValidationErrors = selectionsService.ParseValidateAndSetMembers(benchmarkDimSel, ViewModel.Expression);
                break;
            case ReportFilterChangeType.FromMemberSelection:
                ViewModel.ValidationErrors = selectionsService.UpdateSelectedMembers(benchmarkDimSel, newlySelectedMembers);
                break;
            default:
                // Only reached by a value cast to the enum that is outside its two named members.
                throw new System.NotImplementedException(System.Enum.GetName(changeType));
        }

        // The typed text is replaced by text derived from the selection after the change.
        ViewModel.Expression = ExpressionParser.ToExpression(benchmarkDimSel);
        // A new list copies the members, so the modal settings do not hold the selection's own
        // collection.
        ViewModel.SelectMembersSettings.CurrentSelectedMembers = new System.Collections.Generic.List<Member>(benchmarkDimSel.SelectedMembers);
        StateHasChanged();
    }

    public enum ReportFilterChangeType
    {
        FromExpression = 0,
        FromMemberSelection = 1
    }
}
