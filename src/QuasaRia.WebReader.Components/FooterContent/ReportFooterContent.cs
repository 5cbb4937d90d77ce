/*
 * Shows a one-line status message in the report footer that follows the active report's lifecycle.
 * In OnInitialized it subscribes to the report service's start and finish events and to
 * ReportFooterContentService, so other code can push arbitrary text. Every source funnels into
 * SetMessage, which stores the text and schedules a re-render. Dispose removes the handlers so the
 * services stop calling a disposed component.
 */
using QuasaRia.WebReader.Components.DependencyInjection;
using QuasaRia.WebReader.Components.Grid;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using QuasaRia.Web.Core.Reports.ReportRunning;

namespace QuasaRia.WebReader.Components.FooterContent;

public class ReportFooterContent : QuasaRia.WebReader.Components.DependencyInjection.QuasaRiaServicesComponentBase, IDisposable
{
    [Inject] private ReportFooterContentService ReportFooterService { get; set; }
    [Inject] private IActiveReportService ActiveReportService { get; set; }

    private string message = "";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "footer-content p-2");
        builder.OpenElement(2, "span");
        builder.AddContent(3, message);
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        ActiveReportService.OnReportStarted += ActiveReportService_OnReportStarted;
        ActiveReportService.OnReportFinished += ActiveReportService_OnReportFinished;

        ReportFooterService.OnSetMessage += SetMessage;
    }

    /// <summary>
    /// Order matters here: a blank initial run reads as opened before cancellation or row counts
    /// are checked. A result with no data or zero rows calls nothing, so the earlier "started"
    /// message stays visible.
    /// </summary>
    private void ActiveReportService_OnReportFinished(ReportFinishedEventArgs eventArgs)
    {
        if (eventArgs.OlapQueryResult is not null)
        {
            if (eventArgs.IsInitialBlankReportRun)
            {
                SetMessage("Opened report " + ActiveReportService.Report.Name);
            }
            else if (eventArgs.OlapQueryResult.ReportCancelled)
            {
                SetMessage("Report run of " + ActiveReportService.Report.Name + " was cancelled.");
            }
            else if (eventArgs.OlapQueryResult.HasResult && eventArgs.OlapQueryResult.SizeOfResult > 0)
            {
                var now = DateTime.Now;
                // The "r" format gives the RFC1123 date pattern.
                SetMessage($"Report run finished {now.ToString("r")}, returned {eventArgs.OlapQueryResult.SizeOfResult} rows.");
            }
        }
        else if (eventArgs.ReportRunException is not null)
        {
            // Display a failure message to the user
            SetMessage("Report run of " + ActiveReportService.Report.Name + " failed.");
        }
        else
        {
            // Clear the footer message for any other cases
            SetMessage(string.Empty);
        }
    }

    private void ActiveReportService_OnReportStarted(ReportStartedEventArgs eventArgs)
    {
        var now = DateTime.Now;
        SetMessage($"Report run of {ActiveReportService.Report.Name} started {now.ToString("r")}.");
    }

    private void SetMessage(string message)
    {
        this.message = message;

        // Events may arrive off the renderer's synchronization context, so the re-render is
        // dispatched through InvokeAsync. The returned task is not awaited.
        InvokeAsync(() =>
        {
            StateHasChanged();
        });
    }

    void IDisposable.Dispose()
    {
        ReportFooterService.OnSetMessage -= SetMessage;

        ActiveReportService.OnReportFinished -= ActiveReportService_OnReportFinished;
        ActiveReportService.OnReportStarted -= ActiveReportService_OnReportStarted;
    }
}
