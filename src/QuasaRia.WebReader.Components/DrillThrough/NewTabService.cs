using Microsoft.JSInterop;

namespace QuasaRia.WebReader.Components.DrillThrough;

/// <summary>
/// A service that uses JSInterOp for navigating to url's in new tabs
/// </summary>
public class NewTabService : IAsyncDisposable
{
    private readonly IJSRuntime jSRuntime;
    /// <summary>
    /// Imported lazily on first use and reused for later calls.
    /// </summary>
    private IJSObjectReference? module;

    public NewTabService(IJSRuntime jSRuntime)
    {
        this.jSRuntime = jSRuntime;
    }

    public async Task NavigateToUrlInNewTab(string url)
    {
        try
        {
            await EnsureModuleLoaded();
            // A disconnect or cancel is swallowed, so the caller gets no error and no tab opens.
            await module!.InvokeVoidAsync("OpenNewTab", url);
        }
        catch (Exception ex) when (ex is OperationCanceledException || ex is JSDisconnectedException)
        {
            // Both can be thrown when the user navigates away in the original window
            // before the new tab opens
        }
    }

    private async Task EnsureModuleLoaded()
    {
        module ??= await jSRuntime.InvokeAsync<IJSObjectReference>("import", "./_content/QuasaRia.WebReader.Components/NewTabService.js");
    }

    /// <summary>
    /// Disconnect and cancel are ignored, since the browser side may already be gone.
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
        catch (Exception ex) when (ex is OperationCanceledException || ex is JSDisconnectedException)
        {
        }
    }
}
