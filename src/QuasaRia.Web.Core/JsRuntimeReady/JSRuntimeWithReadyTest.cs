using Microsoft.JSInterop;

namespace QuasaRia.Web.Core.JsRuntimeReady;

/// <summary>
/// Wraps the circuit's JS runtime and tells whether JavaScript interop can be used yet
/// (it cannot while the page is prerendered).
/// </summary>
public class JSRuntimeWithReadyTest
{
    private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(100);
    private readonly IJSRuntime jsRuntime;
    private bool isReady;

    public JSRuntimeWithReadyTest(IJSRuntime jsRuntime)
    {
        this.jsRuntime = jsRuntime;
    }

    /// <summary>
    /// Makes one harmless interop call; true once it has succeeded.
    /// </summary>
    public async Task<bool> IsJSRuntimeReady()
    {
        if (!isReady)
        {
            try
            {
                await jsRuntime.InvokeVoidAsync("console.debug", "QuasaRia: JS runtime ready");
                isReady = true;
            }
            catch (InvalidOperationException)
            {
                // Interop calls cannot be issued during prerendering.
            }
        }

        return isReady;
    }

    /// <summary>
    /// Throws <see cref="JavascriptRuntimeNotReadyException"/> when interop cannot be used yet.
    /// </summary>
    public async Task EnsureRuntimeReady()
    {
        if (!await IsJSRuntimeReady())
        {
            throw new JavascriptRuntimeNotReadyException();
        }
    }

    /// <summary>
    /// Waits until interop can be used.
    /// </summary>
    public async Task WaitUntilJsReady(CancellationToken cancellationToken = default)
    {
        while (!await IsJSRuntimeReady())
        {
            await Task.Delay(PollInterval, cancellationToken);
        }
    }
}
