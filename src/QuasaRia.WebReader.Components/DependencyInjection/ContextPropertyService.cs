/*
 * Copies identifying details of the current browser session into the logging event property store.
 * SetProperties is meant to run before work that may log, so that log events carry those values.
 * The embedded mode is always written. Browser identifier, circuit id and user agent are written
 * only when they are available, so a missing value leaves that property unset rather than empty.
 */
using QuasaRia.WebReader.Components.EmbeddedReports;
using QuasaRia.WebReader.Components.Security.Licencing;
using QuasaRia.WebReader.Components.UserAgent;
using QuasaRia.Web.Core.DependencyInjection;
using QuasaRia.Core.Logging;

namespace QuasaRia.WebReader.Components.DependencyInjection;

/// <summary>
///     Makes properties present in the current context available to logging operations that can occur at any point.
/// </summary>
public class ContextPropertyService
{
    private readonly BrowserIdentifierProvider browserIdentifierProvider;
    private readonly CircuitInfoProvider circuitInfoProvider;

    private readonly IEventPropertyStore eventPropertyStore;
    private readonly IEmbeddedModeService embeddedModeService;
    private readonly UserAgentService userAgentService;

    public ContextPropertyService(
        BrowserIdentifierProvider browserIdentifierProvider,
        IEmbeddedModeService embeddedModeService,
        CircuitInfoProvider circuitInfoProvider,
        UserAgentService userAgentService,
        IEventPropertyStore eventPropertyStore)
    {
        this.browserIdentifierProvider = browserIdentifierProvider;
        this.embeddedModeService = embeddedModeService;
        this.circuitInfoProvider = circuitInfoProvider;
        this.userAgentService = userAgentService;
        this.eventPropertyStore = eventPropertyStore;
    }

    public void SetProperties()
    {
        // Written unconditionally, whatever value the embedded mode service reports.
        eventPropertyStore.SetProperty("EmbeddedMode", embeddedModeService.ViewReportMode);

        // Checked through HasBrowserIdentifier rather than a null test on the identifier itself.
        if (browserIdentifierProvider.HasBrowserIdentifier)
        {
            eventPropertyStore.SetProperty("BrowserIdentifier", browserIdentifierProvider.BrowserIdentifier);
        }

        if (circuitInfoProvider.CircuitId != null)
        {
            eventPropertyStore.SetProperty("CircuitId", circuitInfoProvider.CircuitId);
        }

        // Both null and empty user agents are skipped.
        if (!string.IsNullOrEmpty(userAgentService.UserAgent))
        {
            eventPropertyStore.SetProperty("UserAgent", userAgentService.UserAgent);
        }
    }
}
