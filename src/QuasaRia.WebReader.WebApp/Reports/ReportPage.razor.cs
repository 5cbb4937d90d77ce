/*
 * Opens the report named by the reportId query value, optionally applies a stored drill-through,
 * and optionally runs the report, for both the /report and /embedded-report routes. Opening waits
 * until after a render. OnAfterRenderAsync sets shouldRenderReportComponent, renders the Report
 * component, opens the report through IActiveReportService, renders again, and then runs the
 * report if asked. OnParametersSet and the OnReportClosed handler reset these flags so that a
 * later render opens a different report. Failures are kept in openReportErrorMessage and shown in
 * place of the report.
 */
using QuasaRia.Core;
using QuasaRia.Core.Olap.Reports.EventArgs;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.SharedClientServices.PopularUserReports;
using QuasaRia.Web.Core.Reports.ReportOpening;
using QuasaRia.Web.Core.Reports.ReportRunning;
using QuasaRia.WebReader.Components.DependencyInjection;
using QuasaRia.WebReader.Components.DrillThrough;
using QuasaRia.WebReader.Components.ErrorHandling;
using QuasaRia.WebReader.Components.Notifications;
using QuasaRia.WebReader.Components.Notifications.ReportLoading;
using QuasaRia.WebReader.Components.Notifications.ValidationMessages;
using QuasaRia.WebReader.Components.ReportFilters;
using QuasaRia.WebReader.Components.Reports.Report;
using QuasaRia.WebReader.Components.WaitCursor;
using QuasaRia.WebReader.WebApp.Layouts;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;

namespace QuasaRia.WebReader.WebApp.Reports;

[Authorize]
[Layout(typeof(ReportLayout))]
[Route("/report")]
[Route("/embedded-report")]
public class ReportPage : QuasaRiaServicesComponentBase, IDisposable
{
    [Inject] private ErrorHandler errorHandler { get; set; } = null!;
    [Inject] private SelectionOverrideService selectionOverrideService { get; set; } = null!;
    [Inject] private IPopularUserReportsClientService popularUserReportsService { get; set; } = null!;
    [Inject] private WaitCursorService waitCursorService { get; set; } = null!;
    [Inject] private ReportLoadingNotifierService reportLoadingNotifierService { get; set; } = null!;
    [Inject] private DrillThroughEventStore drillThroughEventStore { get; set; } = null!;
    [Inject] private PageNotificationsService pageNotificationsService { get; set; } = null!;
    [Inject] private ValidationMessageNotifierService validationMessageNotifierService { get; set; } = null!;
    [Inject] private IReportRunService reportRunService { get; set; } = null!;
    [Inject] private IActiveReportService activeReportService { get; set; } = null!;
    [Inject] private IReportOpeningService reportOpeningService { get; set; } = null!;
    [Inject] private ILogger<ReportPage> logger { get; set; } = null!;

    /// <summary>
    /// Id of the report to open; OnParametersSet compares it with the report that is already open.
    /// </summary>
    [SupplyParameterFromQuery(Name = "reportId")]
    [Parameter]
    public Guid reportIdParam { get; set; }

    [SupplyParameterFromQuery(Name = "drillThroughEventId")]
    [Parameter]
    public Guid? drillThroughEventIdParam { get; set; }

    /// <summary>
    /// When true, the report is run once it is open; a drill-through that yields no validation
    /// messages also sets it.
    /// </summary>
    [SupplyParameterFromQuery(Name = "runReport")]
    [Parameter]
    public bool runReportOnOpen { get; set; } = false;

    /// <summary>
    /// Set when opening fails; while it is non-null the page shows an error alert instead of the
    /// report.
    /// </summary>
    string? openReportErrorMessage = null;
    /// <summary>
    /// Id of the last open attempt, so that an error is cleared only when the query points at a
    /// different report.
    /// </summary>
    Guid? lastOpenAttemptReportId = null;
    /// <summary>
    /// While this is false, the next after-render opens the report; setting it back to false
    /// triggers a reopen.
    /// </summary>
    bool shouldRenderReportComponent = false;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, "QuasaRia Reader | Report")));
        builder.CloseComponent();

        // An error takes priority, so a failed open never renders the Report component.
        if (openReportErrorMessage != null)
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "p-3");
            builder.OpenComponent<ErrorAlert>(8);
            builder.AddComponentParameter(9, "ErrorMessage", $"There was an error opening the report: {openReportErrorMessage}");
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (shouldRenderReportComponent)
        {
            builder.OpenComponent<CustomErrorBoundary>(3);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(boundaryBuilder =>
            {
                boundaryBuilder.OpenComponent<Report>(5);
                boundaryBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }

    protected override void OnInitialized()
    {
        activeReportService.OnReportClosed += ActiveReportService_OnReportClosed;
    }

    protected override void OnParametersSet()
    {
        // Example: report A is open and the query changes to B, so A is closed; when
        // OnReportClosed is raised, its handler clears the flags and the next after-render opens
        // B.
        var reportIdParameterChanged = activeReportService.ReportIsOpen && activeReportService.Report!.Id != reportIdParam;
        if (reportIdParameterChanged)
        {
            activeReportService.CloseReport();
        }
        else if (!activeReportService.ReportIsOpen && openReportErrorMessage != null && lastOpenAttemptReportId != reportIdParam)
        {
            openReportErrorMessage = null;
            shouldRenderReportComponent = false;
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Setting the flag before any await stops later renders from starting a second open.
        if (!shouldRenderReportComponent)
        {
            shouldRenderReportComponent = true;
            StateHasChanged();

            // Yielding gives the renderer a chance to process the queued render before opening
            // starts.
            await Task.Yield();

            await OpenSingleReport();
            StateHasChanged();

            await Task.Yield();

            await RunReportIfNeeded();
        }
    }

    private async Task OpenSingleReport()
    {
        openReportErrorMessage = null;
        lastOpenAttemptReportId = reportIdParam;

        // The handle is disposed in the finally block, so the wait cursor and loading notification
        // are removed on success, on an error result and on an exception alike.
        var disableWaitCursorAfterTheReportLoads = await waitCursorService.CreateWebWaitCursor();
        reportLoadingNotifierService.ShowLoadingReportNotification();

        try
        {
            try
            {
                var openReportResult = reportOpeningService.Open(reportIdParam);

                var validationMessages = new List<Core.Validation.ValidationMessage>();

                // An error result stops here; the finally block still dismisses the loading state.
                if (openReportResult.IsError)
                {
                    openReportErrorMessage = openReportResult.ErrorMessage;
                    return;
                }

                if (openReportResult.ValidationMessages?.Any() == true)
                {
                    validationMessages.AddRange(openReportResult.ValidationMessages);
                }

                var hasDrillThroughEventReport = false;
                // A drill-through replaces the newly opened report object with the event's target
                // report.
                var drillThroughTargetReport = await TryGetDrillThroughTargetReport();
                if (drillThroughTargetReport != null)
                {
                    hasDrillThroughEventReport = true;
                    openReportResult.OlapReport = drillThroughTargetReport;
                }

                SetNewReport(openReportResult);

                // Recent-report tracking and selection overrides apply only to a plain open, not
                // to a drill-through target.
                if (!hasDrillThroughEventReport)
                {
                    await popularUserReportsService.AddRecentlyOpenedReport(reportIdParam);

                    var selectionOverrideValidationMessages = selectionOverrideService.TryApplySelectionOverrides();
                    validationMessages.AddRange(selectionOverrideValidationMessages);
                }

                if (validationMessages.Any())
                {
                    validationMessageNotifierService.ShowMessagesAsNotification(validationMessages);
                }
            }
            catch (Exception exc)
            {
                // The message goes to the error handler and is also kept for this page's error
                // alert.
                var errorMessage = $"Failed to open the report (Report Id: {reportIdParam}): {exc.Message}";
                errorHandler.OnError(exc, errorMessage, false);
                openReportErrorMessage = errorMessage;
            }
        }
        finally
        {
            reportLoadingNotifierService.DismissLoadingReportNotification();
            await disableWaitCursorAfterTheReportLoads.DisposeAsync();
        }
    }

    private async Task<OlapReport?> TryGetDrillThroughTargetReport()
    {
        try
        {
            if (!drillThroughEventIdParam.HasValue)
            {
                return null;
            }

            // The event is fetched through RetrieveAndDelete; if it is not found, a warning is
            // logged and shown and the report opens without a drill-through.
            if (drillThroughEventStore.RetrieveAndDelete(drillThroughEventIdParam.Value) is { } drillThroughEvent)
            {
                var olapReport = drillThroughEvent.TargetReport;
                // A target for another report throws; the catch below reports it and returns null,
                // so the report still opens without the drill-through.
                if (olapReport.Id != reportIdParam)
                {
                    throw new Exception("The drill through event data is not for this report.");
                }

                var validationMessages = Core.Olap.Reports.Plugins.DrillThroughPlugin.DrillThroughFromReport(drillThroughEvent, olapReport);

                validationMessageNotifierService.ShowMessagesAsNotification(validationMessages);

                // Example: a drill-through with no validation messages sets runReportOnOpen, so
                // RunReportIfNeeded runs the report after opening; any message leaves it unrun.
                if (!validationMessages.Any())
                {
                    runReportOnOpen = true;
                }

                return olapReport;
            }
            else
            {
                var logMessage = $"Drill through event with Id {drillThroughEventIdParam.Value} was not found. A Drill through can only be executed from the parent report.";
                logger.LogWarning("Drill Through Missing. " + logMessage);

                var notification = new NotificationViewModel
                {
                    Message = logMessage,
                    NotificationLevel = NotificationLevel.Warning,
                    Title = "Drill Through Missing"
                };

                pageNotificationsService.AddNotification(notification);
            }

            return null;
        }
        catch (Exception e)
        {
            errorHandler.OnError(e, "Drill Through Error: Could not apply drill through data to report.", true);
            return null;
        }
    }

    private async Task RunReportIfNeeded()
    {
        // Runs only if opening succeeded and a run was asked for, either by the query or by a
        // drill-through.
        if (activeReportService.ReportIsOpen && runReportOnOpen)
        {
            await Task.Delay(20);
            await reportRunService.RunReport();
        }
    }

    private void SetNewReport(ReportOpeningResult openReportResult)
    {
        activeReportService.OpenNewReport(openReportResult);
        StateHasChanged();
    }

    private void ActiveReportService_OnReportClosed()
    {
        // Resetting both fields lets the next OnAfterRenderAsync open the report for the current
        // reportIdParam.
        openReportErrorMessage = null;
        shouldRenderReportComponent = false;
        StateHasChanged();
    }

    void IDisposable.Dispose()
    {
        // If something has failed to tear down properly (e.g. the report resulting in an error) then ensure here.
        activeReportService.CloseReport();
        // Removing the handler stops the service, which may outlive the page, from calling back
        // into a disposed component.
        activeReportService.OnReportClosed -= ActiveReportService_OnReportClosed;
    }
}
