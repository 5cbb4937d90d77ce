/*
 * Reads and writes CSS custom properties through a JavaScript module imported from the component
 * library's static content. The module is imported on the first get or set call and reused
 * afterwards. ResetAll sets each named property to null one at a time, in sequence. On disposal
 * the module reference is released.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.JSInterop;

namespace QuasaRia.WebReader.Components.CSS;

/// <summary>
///     A service for manipulating css custom properties, aka css variables
/// </summary>
public class CustomPropertyService : IAsyncDisposable
{
    private readonly IJSRuntime jsRuntime;

    /// <summary>
    /// Stays null until the first GetPropertyAsync or SetPropertyAsync call, and also when
    /// DisposeAsync runs before any call.
    /// </summary>
    private IJSObjectReference module;

    public CustomPropertyService(IJSRuntime jSRuntime)
    {
        jsRuntime = jSRuntime;
    }

    public async Task<string> GetPropertyAsync(string name)
    {
        if (module == null)
        {
            await LoadModule();
        }

        return await module.InvokeAsync<string>("GetCSSCustomProperty", name);
    }

    public async Task SetPropertyAsync(string name, string value)
    {
        if (module == null)
        {
            await LoadModule();
        }

        await module.InvokeVoidAsync("SetCSSCustomProperty", name, value);
    }

    public async Task ResetAll(IEnumerable<string> customProperties)
    {
        async Task Reset(string name)
        {
            // Passes null as the value to the script's setter for each property.
            await SetPropertyAsync(name, null);
        }

        foreach (var customProperty in customProperties)
        {
            await Reset(customProperty);
        }
    }

    private async Task LoadModule() => module = await jsRuntime.InvokeAsync<IJSObjectReference>("import", "./_content/QuasaRia.WebReader.Components/CustomPropertyService.js");

    public async ValueTask DisposeAsync()
    {
        // JSDisconnectedException is raised when the browser connection is already gone; it is
        // swallowed so that disposal still completes.
        try
        {
            if (module != null)
            {
                await module.DisposeAsync();
            }
        }
        catch (JSDisconnectedException)
        {
        }
    }
}
