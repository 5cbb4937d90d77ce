/*
 * Enumerates six border positions: the four outer edges plus the inside horizontal and inside
 * vertical lines.
 */
namespace QuasaRia.UI.WPF.Helpers.Converters.Borders
{
    public enum BorderIdentifier
    {
        Left,
        Top,
        Right,
        Bottom,
        InsideHorizontal,
        InsideVertical
    }
}
