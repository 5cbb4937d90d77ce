/*
 * Holds one fixed Pritenex theme that ThemeService returns when a Pritenex data source is found,
 * and ThemeListenerService copies its font and border radius into every dynamic theme.
 */
namespace QuasaRia.WebReader.Components.Themes.Defaults;

/// <summary>
/// The default theme when a Pritenex data source exists and the user has no saved theme.
/// </summary>
public static class PritenexDefaultTheme
{
    /// <summary>
    /// This field is static and mutable, so any edit reaches every later user.
    /// OnBackgroundColourLight is set to var(--bs-body-color), so it follows OnBackgroundColour,
    /// which is #292B2C here.
    /// </summary>
    public static ThemeViewModel Theme = new()
    {
        Name = "Pritenex Default",
        Version = ThemeVersion.Current,
        Logo = "/img/logo/logo-darkbg.svg",
        LogoNarrow = "/img/logo/submark.svg",

        BackgroundColour = "white",
        OnBackgroundColour = "#292B2C",
        OnBackgroundColourLight = "var(--bs-body-color)",
        MenuColour = "#253746",
        OnMenuColour = "#B3F0FE",
        PrimaryColour = "#0275D8",
        OnPrimaryColour = "white",
        CardColour = "white",
        OnCardColour = "#292B2C",
        ModalColour = "white",
        OnModalColour = "#292B2C",
        ReportColumnHeaderColour = "#F8F8F8",
        OnReportColumnHeaderColour = "#333333",
        BorderRadius = "3px",
        FontFamily = "'IBM Plex Sans', var(--bs-font-sans-serif)",
        IsPritenex = true
    };
}
