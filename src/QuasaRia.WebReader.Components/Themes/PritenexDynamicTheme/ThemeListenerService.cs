/*
 * Listens for theme messages from the hosting Pritenex page and turns each one into a saved,
 * applied theme. InitializeThemeListener must run first: it imports the JavaScript module, replays
 * any theme the module reports as saved, and then hands the module a DotNetObjectReference so the
 * page can call OnPritenexThemeMessage. Every message is deserialized, mapped onto a
 * ThemeViewModel and passed to ThemeService.SaveAndApplyTheme, with failures sent to ErrorHandler.
 * DisposeAsync releases the module and the reference.
 */
using QuasaRia.WebReader.Components.ErrorHandling;
using QuasaRia.WebReader.Components.Themes.Defaults;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Newtonsoft.Json;

namespace QuasaRia.WebReader.Components.Themes.PritenexDynamicTheme;

public class ThemeListenerService : IAsyncDisposable
{
    private readonly IJSRuntime jsRuntime;
    private readonly ThemeService themeService;
    private readonly ILogger<ThemeListenerService> logger;
    private readonly ErrorHandler errorHandler;

    private DotNetObjectReference<ThemeListenerService> componentRef;
    /// <summary>
    /// Set by InitializeThemeListener; both this and componentRef stay null until then, which
    /// DisposeAsync checks for.
    /// </summary>
    private IJSObjectReference module;
    
    public ThemeListenerService(IJSRuntime jsRuntime, ThemeService themeService,
        ILogger<ThemeListenerService> logger, ErrorHandler errorHandler)
    {
        this.jsRuntime = jsRuntime;
        this.themeService = themeService;
        this.logger = logger;
        this.errorHandler = errorHandler;
    }

    public async Task InitializeThemeListener(CancellationToken cancellationToken)
    {
        module = await jsRuntime.InvokeAsync<IJSObjectReference>("import", cancellationToken,
            "./_content/QuasaRia.WebReader.Components/PritenexDynamicThemeListener.js");

        string savedTheme = await module.InvokeAsync<string>("GetSavedTheme");
        if (string.IsNullOrEmpty(savedTheme) == false)
        {
            // The saved theme takes the same path as a live message, so a bad saved value is
            // reported instead of stopping the listener from being registered.
            await OnPritenexThemeMessage(savedTheme);
        }

        // Checked before the reference is created, so a cancelled start leaves JavaScript with no
        // handle to call back into.
        cancellationToken.ThrowIfCancellationRequested();
        
        componentRef = DotNetObjectReference.Create(this);
        
        await module.InvokeAsync<object>("InitPritenexDynamicThemeListener", cancellationToken, componentRef);
    }
    
    [JSInvokable]
    public async Task OnPritenexThemeMessage(string themeJsonStr)
    {
        try
        {
            logger.LogDebug("Received dynamic theme message from Pritenex.");

            ThemeViewModel themeViewModel = MapDynamicTheme(themeJsonStr);

            await themeService.SaveAndApplyTheme(themeViewModel);
        }
        catch (Exception e)
        {
            // Parsing, mapping and saving failures end here instead of propagating back to the
            // JavaScript caller.
            errorHandler.OnError(e, "Error when receieving a Pritenex theme message.", false);
        }
    }

    /// <summary>
    /// Invalid JSON throws and is handled by the caller; the font and radius come from the
    /// Pritenex default because the message has no such fields.
    /// </summary>
    private ThemeViewModel MapDynamicTheme(string themeJsonStr)
    {
        // A JSON null literal yields null here, and the property reads below then throw, which the
        // caller's catch also handles.
        PritenexThemeMessage nwTheme = JsonConvert.DeserializeObject<PritenexThemeMessage>(themeJsonStr);

        // LogoNarrow and IsPritenex are left at their defaults, so this theme is not flagged as
        // the Pritenex default.
        return new ThemeViewModel
        {
            Name = "Pritenex Dynamic Theme",
            Version = ThemeVersion.Current,

            BackgroundColour = nwTheme.NwExternalCard,
            OnBackgroundColour = nwTheme.NwExternalCardText,
            OnBackgroundColourLight = nwTheme.NwExternalCardText,

            MenuColour = nwTheme.NwExternalMenuBar,
            OnMenuColour = nwTheme.NwExternalMenuBarText,

            ModalColour = nwTheme.NwExternalCard,
            OnModalColour = nwTheme.NwExternalCardText,

            CardColour = nwTheme.NwExternalCard,
            OnCardColour = nwTheme.NwExternalCardText,

            PrimaryColour = nwTheme.NwExternalPrimary,
            OnPrimaryColour = nwTheme.NwExternalPrimaryText,

            ReportColumnHeaderColour = nwTheme.NwExternalHeader,
            OnReportColumnHeaderColour = nwTheme.NwExternalHeaderText,

            FontFamily = PritenexDefaultTheme.Theme.FontFamily,
            BorderRadius = PritenexDefaultTheme.Theme.BorderRadius,

            Logo = SanitizeLogo(nwTheme.NwExternalLogo)
        };
    }

    /// <summary>
    /// Sanitizes Theme Logo - ThemeViewModel.Logo - so any Pritenex formatting is removed.
    /// </summary>
    /// <returns> A sanitized logo</returns>
    private string SanitizeLogo(string nwExternalLogo)
    {

        if (string.IsNullOrWhiteSpace(nwExternalLogo))
        {
            return string.Empty;
        }
        // Only leading and trailing quotes and spaces are removed: for example, 'logo.svg' with
        // surrounding spaces becomes logo.svg, while any inner characters are kept.
        return nwExternalLogo.Trim(new[] { '\'', ' ' });
    }

    // To Dispose:
    //
    // https://learn.microsoft.com/en-us/aspnet/core/blazor/javascript-interoperability/call-dotnet-from-javascript?view=aspnetcore-7.0#instance-methods
    // https://learn.microsoft.com/en-us/aspnet/core/blazor/javascript-interoperability/call-dotnet-from-javascript?view=aspnetcore-7.0#capture-references-to-javascript-objects
    public async ValueTask DisposeAsync()
    {
        // JSDisconnectedException means the browser connection is already gone, so there is
        // nothing left to release on the JavaScript side and the exception is ignored.
        try
        {
            if (module is not null)
            {
                await module.DisposeAsync();
            }

            if(componentRef is not null)
            {
                componentRef.Dispose();
            }
        }
        catch (JSDisconnectedException)
        {
            
        }
    }
}
