/*
 * Selects whether AboutUIElement renders a list item or a button.
 */
namespace QuasaRia.WebReader.Components.About;

public enum AboutUIElementViewMode
{
    LiElement,
    Button
}
