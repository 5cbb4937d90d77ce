/*
 * Lets the user download the most recent report run as an Excel file. On initialization the
 * component subscribes to the active report service and caches the result of each finished run.
 * Export later combines that cached result with the current report into a generated file, streams
 * it to the browser through a JS function and records a telemetry event. Dispose removes the
 * subscription, so the cache only follows runs that finish while the component is alive.
 */
using System.Globalization;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Helpers.Exporting;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.Web.Core.ApplicationInsights;
using QuasaRia.Web.Core.Reports.ReportRunning;
using QuasaRia.WebReader.Components.DependencyInjection;
using QuasaRia.WebReader.Components.Notifications;
using QuasaRia.WebReader.Components.WaitCursor;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace QuasaRia.WebReader.Components.Export;

public partial class ExportToExcel : QuasaRiaServicesComponentBase, IDisposable
{
    #region Injected Services

    [Inject]
    private IEnrichedTelemetryClient telemetryClient { get; set; } = default!;

    [Inject]
    private ILogger<ExportToExcel> logger { get; set; } = default!;

    [Inject]
    private Microsoft.JSInterop.IJSRuntime JSRuntime { get; set; } = default!;

    [Inject]
    private WaitCursorService waitCursorService { get; set; } = default!;

    [Inject]
    private PageNotificationsService pageNotificationsService { get; set; } = default!;

    [Inject]
    private IActiveReportService activeReportService { get; set; } = default!;

    #endregion

    /// <summary>
    /// Null until a report finishes after the subscription, so a run that finished earlier still
    /// leads to the 'Cannot Export' notice.
    /// </summary>
    private OlapQueryResult? lastKnownRunResult;

    protected override void OnInitialized()
    {
        activeReportService.OnReportFinished += ActiveReportService_OnReportFinished;
    }

    private async Task Export()
    {
        // The wait cursor stays on for the whole export and is released by await using on every
        // exit path, including the early return and the catch.
        await using var _ = await waitCursorService.CreateWebWaitCursor();

        try
        {
            // A missing, result-less or zero-size run stops here with an info notice instead of
            // producing an empty file.
            if (lastKnownRunResult is null || lastKnownRunResult.HasResult == false || lastKnownRunResult.SizeOfResult == 0)
            {
                pageNotificationsService.AddInfoNotification("Cannot Export", "There are no report results to export. Please run the report first.");
                return;
            }

            ReportResults reportResults = new(activeReportService.Report!, lastKnownRunResult);
            string filenameWithoutExtension = GenerateFilename();
            var generatedFile = ReportResultToFileHelper.CreateFile(reportResults, Core.Scheduler.GenerationFileType.Excel, filenameWithoutExtension);
            string filename = generatedFile.ToSafeFilenameWithExtension();

            logger.LogInformation("Exporting Report '{ReportName}' to excel with filename: '{Filename}'",
                activeReportService.Report!.Name,
                filename);

            using var fileStream = new MemoryStream(generatedFile.FileData);
            // The stream reference lets the JS side read the bytes as a stream; it and the memory
            // stream are both disposed at the end of the try block.
            using var streamRef = new Microsoft.JSInterop.DotNetStreamReference(fileStream);
            await JSRuntime.InvokeVoidAsync("downloadFileFromStream", filename, streamRef);

            EventTelemetry telemetryEvent = new("QuasaRia.WebReader.ExportToExcel");
            telemetryClient.TrackEvent(telemetryEvent);
        }
        catch (Exception e)
        {
            string exportErrorMessage = $"Failed to export report `{activeReportService.Report!.Name}` to excel format for download.";
            pageNotificationsService.AddErrorNotification("Failed to export to Excel", exportErrorMessage, e);
            logger.LogError(e, exportErrorMessage);
        }
    }

    private string GenerateFilename()
    {
        string reportName = activeReportService.Report!.Name;
        // Local time formatted with the universal sortable pattern (date, a space, time, then a
        // literal Z), placed after a space following the report name.
        string dateTime = DateTime.Now.ToString(DateTimeFormatInfo.CurrentInfo.UniversalSortableDateTimePattern);

        return $"{reportName} {dateTime}";
    }


    private void ActiveReportService_OnReportFinished(ReportFinishedEventArgs reportFinishedEventArgs)
    {
        lastKnownRunResult = reportFinishedEventArgs.OlapQueryResult;
    }

    void IDisposable.Dispose()
    {
        activeReportService.OnReportFinished -= ActiveReportService_OnReportFinished;
    }
}
