/*
 * Holds the current theme, initially QuasaRiaTheme.Theme; SetCurrentTheme replaces it and then
 * raises an argument-less event, so subscribers re-read CurrentTheme.
 */
using QuasaRia.WebReader.Components.Themes.Defaults;

namespace QuasaRia.WebReader.Components.Themes;

public class ThemeProviderService
{
    public ThemeViewModel CurrentTheme { get; private set; }
        = QuasaRiaTheme.Theme;

    public event Action? CurrentThemeChanged;

    public void SetCurrentTheme(ThemeViewModel themeViewModel)
    {
        CurrentTheme = themeViewModel;
        CurrentThemeChanged?.Invoke();
    }
}
