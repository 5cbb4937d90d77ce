/*
 * Decides per session whether the page runs inside an iframe and exposes the result as a view mode
 * plus a browse-reports flag. The JavaScript module is imported lazily on the first call to
 * DetermineViewReportModeAndSet and kept for reuse, and DisposeAsync releases it. Until that
 * method runs, ViewReportMode holds its default value and CanBrowseReports is false.
 */
using QuasaRia.Web.Core.Reports.EmbeddedReport;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace QuasaRia.WebReader.Components.EmbeddedReports;

public class EmbeddedModeService : IAsyncDisposable, IEmbeddedModeService
{
    public ViewReportMode ViewReportMode { get; private set; }
    public bool CanBrowseReports { get; private set; }

    private readonly IJSRuntime jsRuntime;
    private readonly ILogger<EmbeddedModeService> logger;
    private IJSObjectReference module;

    public EmbeddedModeService(IJSRuntime jsRuntime, ILogger<EmbeddedModeService> logger)
    {
        this.jsRuntime = jsRuntime;
        this.logger = logger;
    }

    public async Task DetermineViewReportModeAndSet()
    {
        if (module is null)
        {
            await LoadModule();
        }

        // Embedded sessions hide browsing. AllowBrowseReports can later switch browsing back on
        // without changing the mode.
        if (await module.InvokeAsync<bool>("IsEmbeddedIframe"))
        {
            ViewReportMode = ViewReportMode.Embedded;
            CanBrowseReports = false;
            logger.LogDebug("New session is embedded in an iframe.");
        }
        else
        {
            ViewReportMode = ViewReportMode.Normal;
            CanBrowseReports = true;
            logger.LogDebug("New session is not embedded in an iframe.");
        }
    }

    /// <summary>
    /// Allows users to display the Browse Reports button in iframe mode, for creation of embedded browse report pages.
    /// </summary>
    public void AllowBrowseReports()
    {
        CanBrowseReports = true;
    }

    private async Task LoadModule()
    {
        module = await jsRuntime.InvokeAsync<IJSObjectReference>(
            "import", "./_content/QuasaRia.WebReader.Components/EmbeddedModeService.js");
    }

    public async ValueTask DisposeAsync()
    {
        try
        {
            if (module is not null)
            {
                await module.DisposeAsync();
            }
        }
        catch (JSDisconnectedException)
        {
            // Once the circuit has disconnected, the browser side cannot be reached, so the module
            // is left undisposed and the exception is swallowed.
            return;
        }
    }
}
