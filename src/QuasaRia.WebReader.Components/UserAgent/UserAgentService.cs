/*
 * Reads the browser's user agent through a lazily imported JS module and keeps it in UserAgent,
 * which stays empty until DetermineUserAgentAndSet has completed.
 */
using Microsoft.JSInterop;

namespace QuasaRia.WebReader.Components.UserAgent;

public class UserAgentService : IAsyncDisposable
{
    private readonly IJSRuntime jsRuntime;

    private IJSObjectReference? module;

    public string UserAgent { get; private set; } = string.Empty;

    public UserAgentService(IJSRuntime jsRuntime)
    {
        this.jsRuntime = jsRuntime;
    }

    public async Task DetermineUserAgentAndSet()
    {
        // The module is imported on first use and reused by later calls.
        if (module == null)
        {
            await LoadModule();
        }

        string userAgent = await module!.InvokeAsync<string>("GetUserAgent");
        UserAgent = userAgent;
    }

    private async Task LoadModule()
    {
        module = await jsRuntime.InvokeAsync<IJSObjectReference>("import", "./_content/QuasaRia.WebReader.Components/UserAgentService.js");
    }

    /// <summary>
    /// A JSDisconnectedException is ignored, since the browser connection can already be gone by
    /// the time the service is disposed.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        try
        {
            if (module is not null)
            {
                await module.DisposeAsync();
            }
        }
        catch (JSDisconnectedException) { }
    }
}
