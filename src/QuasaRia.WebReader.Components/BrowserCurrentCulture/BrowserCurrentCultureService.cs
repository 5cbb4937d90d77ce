using Microsoft.JSInterop;
using System.Globalization;

namespace QuasaRia.WebReader.Components.BrowserCurrentCulture;

/// <summary>
/// Service for handling the browser current culture.
/// 
/// This class needs to be disposable due to an IJSObjectReference being created to load the /BrowserCurrentCulture/BrowserCurrentCultureService.js file
/// </summary>
public class BrowserCurrentCultureService : IAsyncDisposable
{
    private readonly IJSRuntime jsRuntime;
    private IJSObjectReference? module;

    /// <summary>
    /// Stays null until a valid browser language is found, so UserCultureInfo falls back to the
    /// server's current culture.
    /// </summary>
    private CultureInfo? cultureInfoFromBrowser = null;

    public BrowserCurrentCultureService(IJSRuntime jsRuntime)
    {
        this.jsRuntime = jsRuntime;
    }

    /// <summary>
    /// Get the <see cref="CultureInfo"/> set by the user's browser.  If the browser sets a bad value, it defaults back to <see cref="CultureInfo.CurrentCulture"/>
    /// <see cref="DetermineBrowserCultureAndSet"/> must be called on InitAsync for this to return other that default
    /// </summary>
    public CultureInfo UserCultureInfo { get { return cultureInfoFromBrowser ?? CultureInfo.CurrentCulture; } }

    /// <summary>
    /// Sets <see cref="CultureInfo.CurrentCulture"/> to the culture set by <see cref="DetermineBrowserCultureAndSet"/>.
    /// </summary>
    public void SetCultureInfoCurrentCulture()
    {
        // Only changes the culture of the current async flow, and before
        // DetermineBrowserCultureAndSet has run it just reassigns the existing culture.
        CultureInfo.CurrentCulture = this.UserCultureInfo;
    }

    /// <summary>
    /// Load the /BrowserCurrentCulture/BrowserCurrentCultureService.js file and use it to set the culture info based on the browser culture.
    /// This should be called in Blazor's InitAsync method
    /// </summary>
    public async Task DetermineBrowserCultureAndSet()
    {
        // The module is imported once and reused on later calls.
        if (module == null)
        {
            await LoadModule();
        }

        string languageCode = await module!.InvokeAsync<string>("GetBrowserLanguageCode");

        // An unknown or malformed language code leaves any previously found culture unchanged.
        if (IsValidLanguageCode(languageCode, out CultureInfo? browserCulture))
        {
            this.cultureInfoFromBrowser = browserCulture;
        }
    }

    private bool IsValidLanguageCode(string languageCode, out System.Globalization.CultureInfo? cultureInfo)
    {
        cultureInfo = null;

        try
        {
            // GetCultureInfo throws CultureNotFoundException for unknown names and
            // ArgumentNullException for null, and both are swallowed here.
            cultureInfo = System.Globalization.CultureInfo.GetCultureInfo(languageCode);
        }
        catch
        {
            // Fail silently rather than displaying a dialog to the user - outcome is the same as for cultureInfo still being null.
        }

        return cultureInfo != null;
    }

    /// <summary>
    /// Load the /BrowserCurrentCulture/BrowserCurrentCultureService.js file
    /// </summary>
    private async Task LoadModule()
    {
        module = await jsRuntime.InvokeAsync<IJSObjectReference>
                ("import", "./_content/QuasaRia.WebReader.Components/BrowserCurrentCultureService.js");
    }

    public async ValueTask DisposeAsync()
    {
        try
        {
            if (module != null)
            {
                // Disposal can fail when the circuit is already gone even though the reference is
                // non-null.
                await module.DisposeAsync();
            }
        }
        catch (JSDisconnectedException)
        {
            //Dispose is called whenenever a user navigates away from the site 
            //if they aren't running reports and JS is in a disposing state
            //this yields an exception even if already checking if it's not null
            //try/catch around it since the user isn't left doing anything on the site anyway
        }
    }
}
