/*
 * Code-behind for the site logo; it takes the logo height as a parameter (32 by default), the
 * theme from a cascading value and the embedded-mode service by injection.
 */
using QuasaRia.Core.CommonInterfaces.Application;
using QuasaRia.Web.Core.Reports.EmbeddedReport;
using QuasaRia.WebReader.Components.DependencyInjection;
using QuasaRia.WebReader.Components.EmbeddedReports;
using QuasaRia.WebReader.Components.Themes;
using Microsoft.AspNetCore.Components;

namespace QuasaRia.WebReader.Components.Logo;

public partial class SiteLogo : QuasaRiaServicesComponentBase
{
    [Parameter]
    public int LogoHeight { get; set; } = 32;

    [CascadingParameter]
    protected ThemeViewModel CurrentTheme { get; set; } = default!;

    /// <summary>
    /// True only when the cascaded theme sets a non-empty LogoNarrow.
    /// </summary>
    private bool HasNarrowLogo
    {
        get
        {
            return !string.IsNullOrEmpty(CurrentTheme.LogoNarrow);
        }
    }

    /// <summary>
    /// Used to determine if we are in embedded reporting mode.
    /// </summary>
    [Inject]
    private IEmbeddedModeService embeddedMode { get; set; } = default!;
}
