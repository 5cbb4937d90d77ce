/*
 * An immutable payload carrying the fullscreen state reported from the browser.
 */
namespace QuasaRia.WebReader.Components.FullscreenMode;

public class FullscreenChangeEventArgs
{
    public bool IsFullscreen { get; }

    public FullscreenChangeEventArgs(bool isFullscreen)
    {
        IsFullscreen = isFullscreen;
    }
}
