/*
 * Holds fixed CSS value strings for a default border width, colour and style and a font family.
 */
namespace QuasaRia.WebReader.Components.Grid.CSS;

public class Constants
{
    public const string DefaultBorderWidth = "1px";
    public const string DefaultBorderColor = "rgba(220,220,220)";
    public const string DefaultBorderStyle = "solid";
    public const string DefaultFontFamily = "var(--bs-body-font-family)";
}
