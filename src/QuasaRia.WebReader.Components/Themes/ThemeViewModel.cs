/*
 * Describes one site theme as stored in browser storage under ThemeViewModelKey. Each
 * ThemeCustomProperty attribute ties a string property to a CSS custom property name and a
 * description, which ThemeService and ThemeEditor reach by reflection to apply, read and edit
 * values. Name, Version, Logo, LogoNarrow and IsPritenex carry no such attribute.
 */
namespace QuasaRia.WebReader.Components.Themes;

public class ThemeViewModel
{
    /// <summary>
    /// Changing this key means themes stored under the old key are no longer found.
    /// </summary>
    public const string ThemeViewModelKey = "ThemeViewModelKey";

    /// <summary>
    /// Checked by ThemeVersion.IsThemeInvalid when the theme is read back; every built-in and
    /// generated theme here sets ThemeVersion.Current.
    /// </summary>
    public int Version { get; set; }
    public string Name { get; set; }
    public string Logo { get; set; }
    public string LogoNarrow { get; set; }

    /// <summary>
    /// The --bs- names override Bootstrap's body variables, while the --fc- names are the
    /// application's own.
    /// </summary>
    [ThemeCustomProperty("--bs-body-bg", "The background colour")]
    public string BackgroundColour { get; set; }

    [ThemeCustomProperty("--bs-body-color", "The contrasting on background colour")]
    public string OnBackgroundColour { get; set; }

    [ThemeCustomProperty("--fc-body-color-light", "The contrasting lighter on background colour")]
    public string OnBackgroundColourLight { get; set; }

    [ThemeCustomProperty("--fc-menu", "The menu colour")]
    public string MenuColour { get; set; }

    [ThemeCustomProperty("--fc-on-menu", "The contrasting on menu colour")]
    public string OnMenuColour { get; set; }

    [ThemeCustomProperty("--fc-primary", "The semantic primary colour")]
    public string PrimaryColour { get; set; }

    [ThemeCustomProperty("--fc-on-primary", "The contrasting on primary colour")]
    public string OnPrimaryColour { get; set; }

    [ThemeCustomProperty("--fc-card", "The card colour")]
    public string CardColour { get; set; }

    [ThemeCustomProperty("--fc-on-card", "The contrasting on card colour")]
    public string OnCardColour { get; set; }

    [ThemeCustomProperty("--fc-modal", "The modal and report filter background colour")]
    public string ModalColour { get; set; }

    [ThemeCustomProperty("--fc-on-modal", "The contrasting on modal colour")]
    public string OnModalColour { get; set; }

    [ThemeCustomProperty("--fc-report-column-header", "The background colour for the report column headers.")]
    public string ReportColumnHeaderColour { get; set; }

    [ThemeCustomProperty("--fc-on-report-column-header", "The contrasting text colour for report column headers.")]
    public string OnReportColumnHeaderColour { get; set; }

    /// <summary>
    /// Unlike the colours, this holds a CSS length, such as 6px in the QuasaRia default.
    /// </summary>
    [ThemeCustomProperty("--fc-border-radius", "The border radius for buttons and cards")]
    public string BorderRadius { get; set; }

    /// <summary>
    /// Holds a CSS font stack; the QuasaRia default falls back to Bootstrap's sans-serif variable.
    /// </summary>
    [ThemeCustomProperty("--bs-body-font-family", "The default font family")]
    public string FontFamily { get; set; }

    /// <summary>
    /// Plain flag, not a CSS property; it is true only in the Pritenex default theme.
    /// </summary>
    public bool IsPritenex { get; set; }
}
