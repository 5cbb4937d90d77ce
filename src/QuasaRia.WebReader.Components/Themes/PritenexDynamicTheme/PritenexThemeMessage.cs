/*
 * Receives the theme JSON from the hosting Pritenex page through Newtonsoft deserialization. A key
 * missing from the message leaves its property null, and keys that match no JsonProperty name are
 * ignored under the default settings.
 */
using Newtonsoft.Json;

// ReSharper disable InconsistentNaming

namespace QuasaRia.WebReader.Components.Themes.PritenexDynamicTheme;

/// <summary>
/// Shape of the theme JSON sent by the hosting Pritenex page; keys are CSS-style names mapped
/// through JsonProperty.
/// </summary>
public class PritenexThemeMessage
{
    /// <summary>
    /// ThemeListenerService uses the card colour for the background, modal and card colours, and
    /// the card text colour for the on-background, lighter on-background, on-modal and on-card
    /// colours.
    /// </summary>
    [JsonProperty("--nw-external-card")]
    public string NwExternalCard { get; set; }

    [JsonProperty("--nw-external-card-text")]
    public string NwExternalCardText { get; set; }

    /// <summary>
    /// Mapped to the menu colour, and its text partner to the contrasting menu colour.
    /// </summary>
    [JsonProperty("--nw-external-menu-bar")]
    public string NwExternalMenuBar { get; set; }

    [JsonProperty("--nw-external-menu-bar-text")]
    public string NwExternalMenuBarText { get; set; }

    [JsonProperty("--nw-external-primary")]
    public string NwExternalPrimary { get; set; }

    [JsonProperty("--nw-external-primary-text")]
    public string NwExternalPrimaryText { get; set; }

    [JsonProperty("--nw-external-secondary")]
    public string NwExternalSecondary { get; set; }

    [JsonProperty("--nw-external-secondary-text")]
    public string NwExternalSecondaryText { get; set; }

    [JsonProperty("--nw-external-danger")]
    public string NwExternalDanger { get; set; }

    [JsonProperty("--nw-external-danger-text")]
    public string NwExternalDangerText { get; set; }

    [JsonProperty("--nw-external-warning")]
    public string NwExternalWarning { get; set; }

    [JsonProperty("--nw-external-warning-text")]
    public string NwExternalWarningText { get; set; }

    [JsonProperty("--nw-external-info")]
    public string NwExternalInfo { get; set; }

    [JsonProperty("--nw-external-info-text")]
    public string NwExternalInfoText { get; set; }

    [JsonProperty("--nw-external-success")]
    public string NwExternalSuccess { get; set; }

    [JsonProperty("--nw-external-success-text")]
    public string NwExternalSuccessText { get; set; }

    /// <summary>
    /// Mapped to the report column header background and to that header's text colour.
    /// </summary>
    [JsonProperty("--nw-external-header")]
    public string NwExternalHeader { get; set; }

    [JsonProperty("--nw-external-header-text")]
    public string NwExternalHeaderText { get; set; }

    /// <summary>
    /// Passed through SanitizeLogo, which strips surrounding quotes and spaces before the value
    /// becomes the theme logo.
    /// </summary>
    [JsonProperty("--nw-external-logo")]
    public string NwExternalLogo { get; set; }
}
