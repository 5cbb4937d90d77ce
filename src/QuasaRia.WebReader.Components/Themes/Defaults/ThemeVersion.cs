namespace QuasaRia.WebReader.Components.Themes.Defaults;

/// <summary>
/// Because we've updated default themes as we have developed the app, this is the goto way of dealing with backwaards compatibility.
/// When an breaking theme update is required, increment the number and use expressions like this:
/// <example> if (theme.Version < 2) ; </example>
/// </summary>
public static class ThemeVersion
{
    //v1: FC1805  First versioned version
    //v2: FC1807 New Theme Version, backward compatibility.
    //V3: FC1807  Added CustomPlans & imports.  HYPERLINK icon.
    //V4: FC2101 "Segoe UI" fonts. Added Quick Add Measure & Attributes
    public const int Current = 4;

    /// <summary>
    /// Checks if the Theme is missing new properties that have been introduced if the theme is older that the current version.
    /// </summary>
    /// <returns>True if the theme is an older version and properties are missing.  False if the theme is up to date. </returns>
    public static bool IsThemeInvalid(this ThemeViewModel themeViewModel)
    {
        // Any theme saved before the current version counts as invalid, so raising Current makes
        // every stored theme below the new number report missing properties.
        return themeViewModel.Version < Current;
    }
}
