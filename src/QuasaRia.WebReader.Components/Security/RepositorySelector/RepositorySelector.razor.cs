/*
 * Lets the user choose and verify a repository server URL before moving on to the login page.
 * After the first render it loads suggested servers and any current server URL, then enables Save.
 * Save clears the current server, checks the URL format, adds the URL to the suggestions and asks
 * the server provider to set it under a wait cursor. Success navigates to login, while a
 * validation error, a failed result or an exception is shown below the buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using QuasaRia.Core.Web;
using QuasaRia.SharedClientServices.RepositoryServerProvider;
using QuasaRia.WebReader.Components.DependencyInjection;
using QuasaRia.WebReader.Components.WaitCursor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace QuasaRia.WebReader.Components.Security.RepositorySelector;

public class RepositorySelector : QuasaRiaServicesComponentBase
{
    [Inject]
    private WaitCursorService waitCursorService { get; set; }
    
    [Inject]
    private IRepositoryServerProvider repositoryServerProvider { get; set; }

    [Inject]
    private RepositorySelectorService repositortSelectorService { get; set; }

    [Inject]
    private NavigationManager navigationManager { get; set; }

    private string repositoryServerUrl;


    private bool showCancelButton;
    /// <summary>
    /// Starts true so Save shows a disabled spinner until the first-render loading finishes.
    /// </summary>
    private bool processing = true;

    /// <summary>
    /// A set keeps the datalist free of duplicate entries when the same URL is saved twice.
    /// </summary>
    private HashSet<string> suggestedServerSet = new();

    private string errorMessage;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<label class=\"ms-1 form-label\" data-testid=\"RepositoryServerToggle\" for=\"repository-input\">\n    Choose your Server\n</label>\n\n");

        // Server url input
        builder.OpenElement(1, "input");
        builder.AddAttribute(2, "placeholder", "URL of the QuasaRia Server");
        builder.AddAttribute(3, "id", "repository-input");
        builder.AddAttribute(4, "class", "form-control mb-2");
        builder.AddAttribute(5, "data-testid", "RepositoryServerUrl");
        builder.AddAttribute(6, "aria-describedby", "repository-input-help");
        builder.AddAttribute(7, "list", "servers");
        builder.AddAttribute(8, "value", BindConverter.FormatValue(repositoryServerUrl));
        // The binder updates the field on the input's change event, not on each keystroke.
        builder.AddAttribute(9, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => repositoryServerUrl = value, repositoryServerUrl));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();

        // Suggested servers
        if (suggestedServerSet.Any())
        {
            // The datalist is rendered only when there are suggestions; the input's list attribute
            // links to it by id.
            builder.OpenElement(10, "datalist");
            builder.AddAttribute(11, "id", "servers");
            foreach (var suggestedServer in suggestedServerSet)
            {
                builder.OpenElement(12, "option");
                builder.AddContent(13, suggestedServer);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        if (processing)
        {
            builder.AddMarkupContent(14, "<button class=\"btn btn-fc-primary\" disabled><i class=\"fa-solid fa-circle-notch fa-spin fa-fw\"></i>\n        &nbsp;Save&nbsp;\n    </button>");
        }
        else
        {
            builder.OpenElement(15, "button");
            builder.AddAttribute(16, "class", "btn btn-fc-primary");
            builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TestAndSetRepositoryUrl));
            builder.AddMarkupContent(18, "<i class=\"fa-solid fa-globe fa-fw\"></i>\n        &nbsp;Save&nbsp;\n    ");
            builder.CloseElement();
        }

        // The Cancel link appears only when a server URL was already present, giving a way back to
        // login.
        if (showCancelButton)
        {
            builder.OpenElement(19, "a");
            builder.AddAttribute(20, "href", "login");
            builder.AddAttribute(21, "class", "btn btn-fc-secondary ms-4");
            builder.AddMarkupContent(22, "<i class=\"fa-solid fa-circle-left fa-fw\"></i>\n        &nbsp;Cancel\n    ");
            builder.CloseElement();
        }

        if (!string.IsNullOrEmpty(errorMessage))
        {
            builder.OpenElement(23, "p");
            builder.AddAttribute(24, "class", "my-2 validation-message");
            builder.AddContent(25, errorMessage);
            builder.CloseElement();
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Loading runs after the first render, so that render shows the disabled button.
            // StateHasChanged is needed because OnAfterRenderAsync does not re-render by itself.
            suggestedServerSet = repositortSelectorService.GetSuggestedRepositories();

            var repositoryUrl = await repositoryServerProvider.TryGetRepositoryServerUrlToPopulate();
            if (!string.IsNullOrEmpty(repositoryUrl))
            {
                repositoryServerUrl = repositoryUrl.ToLower();
                showCancelButton = true;
            }

            processing = false;

            StateHasChanged();
        }
    }

    /// <summary>
    /// Clearing first means a failed attempt leaves no repository server set.
    /// </summary>
    private async Task TestAndSetRepositoryUrl()
    {
        // Clear existing for signin
        await repositoryServerProvider.ClearRepositoryServer();

        processing = true;
        errorMessage = null;

        // Renders the spinner and removes the old error before the awaits below.
        StateHasChanged();

        try
        {
            var repositoryServerUrlParsed = new ServerUrl
            {
                Url = repositoryServerUrl
            };


            if (!repositoryServerUrlParsed.IsValid)
            {
                var repositoryServerErrors = repositoryServerUrlParsed.Validate();
                // Messages are joined with ". ", so "A" and "B" become "A. B".
                errorMessage = string.Join(". ", repositoryServerErrors.Select(v => v.Message));
                // Returning still runs finally, and the click callback re-renders the component
                // afterwards.
                return;
            }

            // add to suggestions
            suggestedServerSet.Add(repositoryServerUrl);

            try
            {
                // resolve the repository server
                await using var waitCursor = await waitCursorService.CreateWebWaitCursor();
                var setResult = await repositoryServerProvider.SetRepositoryServerUrl(repositoryServerUrlParsed);
                if (setResult.IsSuccess)
                {
                    navigationManager.NavigateTo("login");
                    return;
                }

                errorMessage = setResult.ErrorMessage;
            }
            catch (Exception e)
            {
                // Exceptions from the wait cursor or the provider become a message and are not
                // rethrown.
                errorMessage = $"Failed to connect to the Repository Server: {e.Message}";
            }
        }
        finally
        {
            // Runs on every exit path, so Save is enabled again after an error.
            processing = false;
        }
    }
}
