/*
 * Names the four outer edges plus the inside horizontal and vertical lines.
 */
namespace QuasaRia.WebReader.Components.CSS;

public enum BorderPosition
{
    Left,
    Top,
    Right,
    Bottom,
    InsideHorizontal,
    InsideVertical
}
