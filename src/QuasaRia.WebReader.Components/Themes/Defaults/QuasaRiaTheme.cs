/*
 * Holds the built-in QuasaRia theme that ThemeService falls back to. Its logo comes from
 * ApplicationInfo when the class is first used, while the colours, radius and font are fixed
 * values.
 */
using QuasaRia.Core.CommonInterfaces.Application;

namespace QuasaRia.WebReader.Components.Themes.Defaults;

/// <summary>
/// The standard theme, used when there is no saved theme and no Pritenex data source.
/// </summary>
public static class QuasaRiaTheme
{
    /// <summary>
    /// ThemeService.GetThemeToUse returns this same instance rather than a copy, so any change made
    /// to it is seen by every later caller.
    /// </summary>
    public static ThemeViewModel Theme = new()
    {
        Name = "QuasaRia Default",
        
        Version = ThemeVersion.Current,

        Logo = ApplicationInfo.Instance.SplashImageURL,
        LogoNarrow =  "/img/logo/submark.svg",

        BackgroundColour = "#faf9f5",
        OnBackgroundColour = "#737373",
        OnBackgroundColourLight = "#949EB4",
        MenuColour = "#ffffff",
        OnMenuColour = "#a9906a",
        PrimaryColour = "#a9906a",
        OnPrimaryColour = "#ffffff",
        CardColour = "#ffffff",
        OnCardColour = "#808080",
        ModalColour = "#f9f9f9",
        OnModalColour = "#404040",
        ReportColumnHeaderColour = "#ffffff",
        OnReportColumnHeaderColour = "#737373",
        BorderRadius = "6px",
        FontFamily = "LatoLatinWeb, var(--bs-font-sans-serif)",
        IsPritenex = false
    };
}
