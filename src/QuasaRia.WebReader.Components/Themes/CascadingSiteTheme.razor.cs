/*
 * Cascades the site's current theme to child content and keeps it in step with
 * ThemeProviderService. The theme is read when parameters are set, each CurrentThemeChanged event
 * re-reads it and re-renders, and disposal detaches the handler.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using System;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using QuasaRia.WebReader.Components.DependencyInjection;
using QuasaRia.WebReader.Components.CSS;

namespace QuasaRia.WebReader.Components.Themes;

public partial class CascadingSiteTheme : QuasaRiaServicesComponentBase, IDisposable
{
    [Inject]
    private ThemeProviderService themeProviderService { get; set; }

    [Parameter] [EditorRequired] public RenderFragment ChildContent { get; set; }
    public ThemeViewModel CurrentTheme { get; private set; }

    protected override void OnParametersSet()
    {
        CurrentTheme = themeProviderService.CurrentTheme;

        // OnParametersSet can run many times, so removing the handler before adding it keeps
        // exactly one subscription per component.
        themeProviderService.CurrentThemeChanged -= OnCurrentThemeChanged;
        themeProviderService.CurrentThemeChanged += OnCurrentThemeChanged;
    }

    private void OnCurrentThemeChanged()
    {
        CurrentTheme = themeProviderService.CurrentTheme;

        StateHasChanged();
    }

    void IDisposable.Dispose()
    {
        themeProviderService.CurrentThemeChanged -= OnCurrentThemeChanged;
    }
}
