/*
 * Names the CSS custom properties for the alternate row colour and the border width, colour and
 * style.
 */
namespace QuasaRia.WebReader.Components.Grid.CSS;

public static class ReportCustomProperties
{
    public const string AlternateRowColor = "--fc-alternate-row-colour";
    public const string BorderWidth = "--fc-border-width";
    public const string BorderColor = "--fc-border-color";
    public const string BorderStyle = "--fc-border-style";

    /// <summary>
    /// Each read builds a new array of the four names, in declaration order.
    /// </summary>
    public static IEnumerable<string> All => new[]
    {
        AlternateRowColor,
        BorderWidth,
        BorderColor,
        BorderStyle
    };
}
