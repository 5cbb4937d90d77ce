/*
 * Lets the user view and edit the site theme as a list of CSS custom property entries. The list is
 * built after the first render from the theme that ThemeService picks. Submitting copies the
 * edited values into a new custom theme that is saved and applied, while reset and apply change
 * the theme and then reload the page.
 */
using QuasaRia.WebReader.Components.CSS;
using QuasaRia.WebReader.Components.DependencyInjection;
using QuasaRia.WebReader.Components.Themes.Defaults;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace QuasaRia.WebReader.Components.Themes;

public partial class ThemeEditor : QuasaRiaServicesComponentBase
{
    [Inject] private NavigationManager navigationManager { get; set; }
    [Inject] private ThemeService themeService { get; set; }

    private IEnumerable<ThemeCustomPropertyInfo> viewModel;
    private string currentThemeName = "No theme set.";
    private bool RenderComponent => viewModel != null;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            ThemeViewModel themeToUse = await themeService.GetThemeToUse();
            if (themeToUse != null)
            {
                this.currentThemeName = themeToUse.Name;
            }
            else
            {
                themeToUse = await themeService.LoadThemeFromCustomPropertyValues();
            }
            this.viewModel = ThemeCustomPropertyAttribute.BuildThemeCustomPropertyInfo(themeToUse);
            // The list is filled after rendering, so a re-render is needed to show it; until then
            // RenderComponent is false.
            StateHasChanged();
        }
    }

    private async Task HandleValidSubmit()
    {
        ThemeViewModel themeViewModel = new ThemeViewModel
        {
            Name = "Custom Theme",
            Version = ThemeVersion.Current
        };

        foreach (ThemeCustomPropertyInfo themePropertyInfo in this.viewModel)
        {
            // Name and Version come from the initializer above; every other value is copied by
            // reflection from the edited entries.
            themePropertyInfo.ClassPropertyInfo.SetValue(themeViewModel, themePropertyInfo.CssCustomPropertyValue);
        }

        await themeService.SaveAndApplyTheme(themeViewModel);
    }

    private async Task ResetTheme()
    {
        await themeService.ClearTheme();

        // ClearTheme does not notify ThemeProviderService, so the forced reload is what makes the
        // page drop the old theme.
        navigationManager.NavigateTo(navigationManager.Uri, true);
    }

    private async Task ApplyTheme(ThemeViewModel themeViewModel)
    {
        await themeService.SaveAndApplyTheme(themeViewModel);

        navigationManager.NavigateTo(navigationManager.Uri, true);
    }
}
