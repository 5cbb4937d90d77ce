using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace QuasaRia.WebReader.Components.FullscreenMode;

/// <summary>
/// Bridges to a JavaScript module that requests or exits fullscreen and calls back into .NET when
/// the state changes.
/// </summary>
public class FullscreenService : IAsyncDisposable
{
    public event EventHandler<FullscreenChangeEventArgs> FullscreenModeChanged;

    private readonly IJSRuntime jsRuntime;
    private readonly ILogger<FullscreenService> logger;
    private DotNetObjectReference<FullscreenService> componentRef;
    private IJSObjectReference module;

    public FullscreenService(IJSRuntime jsRuntime, ILogger<FullscreenService> logger)
    {
        this.jsRuntime = jsRuntime;
        this.logger = logger;
    }

    public async Task Initialize(CancellationToken cancellationToken)
    {
        // Initialize must finish before RequestFullscreen or ExitFullscreen, which use the module
        // without a null check.
        module = await jsRuntime.InvokeAsync<IJSObjectReference>(
            "import",
            cancellationToken,
            "./_content/QuasaRia.WebReader.Components/FullscreenService.js");

        // Create a DotNetObjectReference to this instance, so we can pass it to the InitFullscreenService method
        //   as a callback
        componentRef = DotNetObjectReference.Create(this);

        // Hands the reference to the script so it can call OnFullscreenChangeEnter and
        // OnFullscreenChangeExit.
        await module.InvokeAsync<object>(
            "InitFullscreenService", cancellationToken, componentRef);
    }

    public async Task RequestFullscreen()
    {
        logger.LogDebug("Invoking js method 'RequestFullscreen'");
        await module.InvokeVoidAsync("RequestFullscreen");
    }
    
    public async Task ExitFullscreen()
    {
        logger.LogDebug("Invoking js method 'ExitFullscreen'");
        await module.InvokeVoidAsync("ExitFullscreen");
    }

    /// <summary>
    /// Called by JavaScript method when the full screen changes to full screen
    /// Note: we don't appear to be able to return an object from a JSInvokable method
    /// </summary>
    [JSInvokable]
    public void OnFullscreenChangeEnter()
    {
        logger.LogDebug("OnFullscreenChangeEnter was invoked from js.");
        FullscreenModeChanged?.Invoke(this, new FullscreenChangeEventArgs(true));
    }

    /// <summary>
    /// Called by JavaScript method when the full screen changes to not full screen
    /// Note: we don't appear to be able to return an object from a JSInvokable method
    /// </summary>
    [JSInvokable]
    public void OnFullscreenChangeExit()
    {
        logger.LogDebug("OnFullscreenChangeExit was invoked from js.");
        FullscreenModeChanged?.Invoke(this, new FullscreenChangeEventArgs(false));
    }

    public async ValueTask DisposeAsync()
    {
        try
        {
            if (module is not null)
            {
                await module.DisposeAsync();
            }

            // The reference is disposed after the module, so the script can no longer call back
            // into this instance.
            componentRef?.Dispose();
        }
        catch (JSDisconnectedException) { return; }
    }
}
