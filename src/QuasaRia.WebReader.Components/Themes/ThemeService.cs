/*
 * Chooses, stores and applies the site theme. GetThemeToUse prefers a valid theme saved in browser
 * storage, then the Pritenex default when a Pritenex data source exists, then the QuasaRia
 * default. ApplyTheme writes each non-empty themed value as a CSS custom property through
 * CustomPropertyService and then tells ThemeProviderService, which components such as
 * CascadingSiteTheme listen to. SaveAndApplyTheme stores before applying, and ClearTheme resets
 * the properties and removes the stored theme.
 */
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex;
using QuasaRia.Core.QuasaRiaServerApi;
using QuasaRia.Core.Repository;
using QuasaRia.Core.Repository.UserGroups;
using QuasaRia.SharedClientServices.Data;
using QuasaRia.WebReader.Components.CSS;
using QuasaRia.WebReader.Components.Themes.Defaults;
using QuasaRia.Web.Core.BrowserStorage;
using Microsoft.Extensions.Logging;

namespace QuasaRia.WebReader.Components.Themes;

public class ThemeService
{
    private readonly CustomPropertyService customPropertyService;
    private readonly IBrowserStorage browserStorage;
    private readonly IQuasaRiaRepository repository;
    private readonly QuasaRiaServerApiConnection quasaRiaServerApiConnection;
    private readonly ThemeProviderService themeProviderService;
    private readonly ILogger<ThemeService> logger;

    public ThemeService(CustomPropertyService customPropertyService, IBrowserStorage browserStorage, IQuasaRiaRepository repository,
        QuasaRiaServerApiConnection quasaRiaServerApiConnection, ThemeProviderService themeProviderService,
        ILogger<ThemeService> logger)
    {
        this.customPropertyService = customPropertyService;
        this.browserStorage = browserStorage;
        this.repository = repository;
        this.quasaRiaServerApiConnection = quasaRiaServerApiConnection;
        this.themeProviderService = themeProviderService;
        this.logger = logger;
    }

    /// <summary> Reads the theme from the data sources and browser storage to determine the theme to use. </summary>
    public async Task<ThemeViewModel> GetThemeToUse()
    {
        ThemeViewModel themeToUse = QuasaRiaTheme.Theme;

        ThemeViewModel themeViewModel = await TryGetUserSavedTheme();
        if (themeViewModel != null)
        {
            themeToUse = themeViewModel;
        }
        else
        {
            // Data sources are consulted only when no valid saved theme exists, so a user's saved
            // choice always wins.
            if (TryDetermineThemeFromDataSources(out ThemeViewModel result))
            {
                themeToUse = result;
            }
        }

        return themeToUse;    
    }

    public async Task SaveAndApplyTheme(ThemeViewModel viewModel)
    {
        // Storing comes first, so the theme is kept even if applying it later fails.
        await browserStorage.SetAsync(ThemeViewModel.ThemeViewModelKey, viewModel);

        await ApplyTheme(viewModel);
    }

    public async Task<ThemeViewModel> LoadThemeFromCustomPropertyValues()
    {
        ThemeViewModel customTheme = new ThemeViewModel
        {
            Name = "Custom Theme",
            Version = ThemeVersion.Current,
        };

        IEnumerable<ThemeCustomPropertyInfo> properties = ThemeCustomPropertyAttribute.BuildThemeCustomPropertyInfo(customTheme);

        foreach (ThemeCustomPropertyInfo themePropertyInfo in properties)
        {
            string propertyValue = await customPropertyService.GetPropertyAsync(themePropertyInfo.CssCustomPropertyName);

            // Properties with no current CSS value stay null on the returned theme.
            if (!string.IsNullOrEmpty(propertyValue))
            {
                themePropertyInfo.ClassPropertyInfo.SetValue(customTheme, propertyValue);
            }
        }

        return customTheme;
    }


    /// <summary> Applies the current theme to the website.</summary>
    public async Task ApplyTheme(ThemeViewModel themeViewModel)
    {
        IEnumerable<ThemeCustomPropertyInfo> properties = ThemeCustomPropertyAttribute.BuildThemeCustomPropertyInfo(themeViewModel);

        List<Task> applyingProperties = new List<Task>();

        foreach (ThemeCustomPropertyInfo themePropertyInfo in properties)
        {
            // Empty values are skipped, so the property keeps whatever value was set before; for
            // example, a theme without a border radius leaves the previous radius in place.
            if (!string.IsNullOrEmpty(themePropertyInfo.CssCustomPropertyValue))
            {
                // The calls are started together and awaited as a group below; if one fails,
                // WhenAll throws and the provider is not told about the theme.
                Task applyProperty = customPropertyService.SetPropertyAsync(themePropertyInfo.CssCustomPropertyName, themePropertyInfo.CssCustomPropertyValue);

                applyingProperties.Add(applyProperty);
            }
        }

        await Task.WhenAll(applyingProperties);

        themeProviderService.SetCurrentTheme(themeViewModel);
    }

    public async Task ClearTheme()
    {
        //Remove any saved custom property values
        IEnumerable<string> propertyNames = ThemeCustomPropertyAttribute.BuildThemeCustomPropertyInfo(new ThemeViewModel()).Select(x => x.CssCustomPropertyName);
        // An empty ThemeViewModel is used only to list the CSS property names to reset.
        await customPropertyService.ResetAll(propertyNames);

        //Remove the saved theme
        await browserStorage.DeleteAsync(ThemeViewModel.ThemeViewModelKey);
    }


    private async Task<ThemeViewModel> TryGetUserSavedTheme()
    {
        ThemeViewModel themeViewModel = await browserStorage.GetAsync<ThemeViewModel>(ThemeViewModel.ThemeViewModelKey);
        if (themeViewModel == null)
        {
            return null;
        }

        // An outdated or invalid saved theme is deleted, so later reads fall through to the
        // defaults instead of failing the same check again.
        if (ThemeVersion.IsThemeInvalid(themeViewModel))
        {
            await browserStorage.DeleteAsync(ThemeViewModel.ThemeViewModelKey);
            return null;
        }

        return themeViewModel;
    }

    /// <summary> Determines the theme to use when a it is not saved in browser storage and/or has been cleared.</summary>
    private bool TryDetermineThemeFromDataSources(out ThemeViewModel themeViewModel)
    {
        themeViewModel = null;

        // Without a configured, authenticated server connection the data sources are not read, and
        // the caller keeps the QuasaRia default.
        if (quasaRiaServerApiConnection.IsConfigured == false || quasaRiaServerApiConnection.IsAuthenticated == false)
        {
            return false;
        }

        try
        {
            IRepositoryUser systemUser = new SystemUser();
            var dataSources = DataSourceService.GetAll(repository, systemUser);

            if (dataSources.Any(x => x is PritenexApiDataSource))
            {
                themeViewModel = PritenexDefaultTheme.Theme;
            }
        }
        catch (Exception e)
        {
            // A failure is logged and treated as no match, so the caller falls back to the
            // QuasaRia default.
            logger.LogError(e, "Failed to determine a default theme from the data sources.");
        }
        
        return themeViewModel != null;
    }
}
