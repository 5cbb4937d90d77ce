/*
 * Edits the fixed date of a bucketing date variable through an HTML date input. Each time
 * parameters are set, the current date is read from the variable member. Each change is sent to
 * the selections service, which returns validation errors for display.
 */
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Selections.Variables;
using QuasaRia.WebReader.Components.DependencyInjection;
using Microsoft.AspNetCore.Components;
using System;
using QuasaRia.Web.Core.Reports.Selections;

namespace QuasaRia.WebReader.Components.ReportFilters.BucketingFixedDateVariableSelectionReportFilter;

public partial class BucketingFixedDateVariableSelectionReportFilter : QuasaRiaServicesComponentBase
{
    [Parameter] [EditorRequired] public SelectionReportFilterViewModel ViewModel { get; set; }
    [Inject] private SelectionsService _selectionsService { get; set; }

    /// <summary>
    /// This is the value format used by HTML date inputs, so the date round-trips through the input
    /// unchanged.
    /// </summary>
    private const string inputTypeDateFormat = "yyyy-MM-dd";

    private DateTime _fixedDate;
    private string DateTimeFormatted => _fixedDate.ToString(inputTypeDateFormat);
    private BucketingFixedDateVariableDimension dimension;

    protected override void OnParametersSet()
    {
        // A direct cast, so this throws if the selection's dimension is some other dimension type.
        dimension = (BucketingFixedDateVariableDimension) ViewModel.Selection.Dimension;
        _fixedDate = dimension.VariableMember.CodeValue.GetValueAsDateTime();
    }

    private void OnInputChange(ChangeEventArgs eventArgs)
    {
        // The raw input text is kept as the expression, and the errors the service returns for it
        // replace any earlier ones.
        ViewModel.Expression = eventArgs.Value.ToString();
        ViewModel.ValidationErrors =
            _selectionsService.SetFixedDateForBucketingFixedDateVariableSelection(
                (BucketingFixedDateVariableSelection) ViewModel.Selection, ViewModel.Expression);
        StateHasChanged();
    }
}
