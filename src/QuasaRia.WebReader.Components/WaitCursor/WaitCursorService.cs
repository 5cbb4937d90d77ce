/*
 * Shows a document-wide wait cursor while any WebWaitCursor handle is alive. CreateWebWaitCursor
 * counts handles and, on the first one, sets the cursor through a lazily imported JS module. Each
 * handle's DisposeAsync calls back into WebWaitCursorDisposed, which clears the cursor when the
 * count returns to zero. Navigation clears the cursor and resets the count, and after disposal
 * every JS call returns early.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace QuasaRia.WebReader.Components.WaitCursor;

public class WaitCursorService : IAsyncDisposable
{
    private readonly IJSRuntime jsRuntime;
    private readonly NavigationManager navigationManager;
    private readonly Microsoft.Extensions.Logging.ILogger<WaitCursorService> logger;

    private IJSObjectReference? module;
    private bool disposed;

    /// <summary>
    /// Number of live handles; for example, nested waits go 0→1 (cursor set), then 1→2, and on
    /// disposal 2→1, then 1→0 (cursor cleared).
    /// </summary>
    private int stackCounter;

    public WaitCursorService(IJSRuntime jSRuntime,
        NavigationManager navigationManager,
        Microsoft.Extensions.Logging.ILogger<WaitCursorService> logger)
    {
        this.jsRuntime = jSRuntime;
        this.navigationManager = navigationManager;
        this.logger = logger;

        this.navigationManager.LocationChanged += NavigationManager_LocationChanged;
    }

    /// <summary>
    /// Navigation drops any outstanding count. Handles disposed afterwards are held at zero and
    /// only repeat the clear call. Errors inside ClearDocumentWaitCursor are caught there, so this
    /// async void handler does not rethrow them.
    /// </summary>
    private async void NavigationManager_LocationChanged(object? sender, LocationChangedEventArgs e)
    {
        await ClearDocumentWaitCursor();
        stackCounter = 0;
    }

    public async Task<WebWaitCursor> CreateWebWaitCursor()
    {
        if (stackCounter == 0)
        {
            await SetDocumentWaitCursor();
        }

        stackCounter++;

        return new WebWaitCursor(this);
    }

    public async Task WebWaitCursorDisposed()
    {
        // Keeps the count from going below zero when a handle outlives a navigation reset.
        if (stackCounter > 0)
        {
            stackCounter--;
        }

        if (stackCounter == 0)
        {
            await ClearDocumentWaitCursor();
        }
    }

    private async Task SetDocumentWaitCursor()
    {
        if (disposed)
        {
            return;
        }

        // JS failures are logged rather than thrown, so a failed cursor call does not break the
        // operation that asked for it.
        try
        {
            if (module is null)
            {
                await LoadModule();
            }

            await module!.InvokeVoidAsync("setDocumentWaitCursor");
        }
        catch (OperationCanceledException)
        { /* Happens while debugging, not a problem */ }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to invoke js function `setDocumentWaitCursor`.");
        }
    }

    private async Task ClearDocumentWaitCursor()
    {
        if (disposed)
        {
            return;
        }

        try
        {
            if (module is null)
            {
                await LoadModule();
            }

            await module!.InvokeVoidAsync("clearDocumentWaitCursor");
        }
        catch (OperationCanceledException)
        { /* Happens while debugging, not a problem */ }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to invoke js function `clearDocumentWaitCursor`.");
        }
    }

    private async Task LoadModule()
    {
        module = await jsRuntime.InvokeAsync<IJSObjectReference>("import", "./_content/QuasaRia.WebReader.Components/WaitCursorService.js");
    }

    public async ValueTask DisposeAsync()
    {
        navigationManager.LocationChanged -= NavigationManager_LocationChanged;

        try
        {
            if (module is not null)
            {
                await module.DisposeAsync();
            }
        }
        catch { }

        // Set after the module is released; later set and clear calls then return early instead of
        // loading the module again.
        disposed = true;
    }
}

public class WebWaitCursor : IAsyncDisposable
{
    private readonly WaitCursorService waitCursorService;

    internal WebWaitCursor(WaitCursorService waitCursorService)
    {
        this.waitCursorService = waitCursorService;
    }

    public async ValueTask DisposeAsync()
    {
        try
        {
            await waitCursorService.WebWaitCursorDisposed();
        }
        catch (JSDisconnectedException)
        { }
    }
}
