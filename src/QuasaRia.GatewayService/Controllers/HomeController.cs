/*
 * Serves the gateway's root status page. Index returns an empty 200 when the
 * DeploymentOptions:DisableRootPage setting is true, and otherwise renders the same view as Home.
 * The view model carries the mapped configuration and, when the app is configured, the result of a
 * ping to the server. A logged error message is added if that ping fails.
 */
using Microsoft.AspNetCore.Authorization;
using AutoMapper;
using QuasaRia.Core.ApiClient.GatewayServices;
using QuasaRia.GatewayService.Services;
using QuasaRia.GatewayService.ViewModels;
using QuasaRia.Core.ClassMappings;
using Microsoft.AspNetCore.Mvc;

namespace QuasaRia.GatewayService.Controllers;

[Route("")]
[AllowAnonymous]
public class HomeController : Controller
{
    private const string DisableRootPageSettingsKey = "DeploymentOptions:DisableRootPage";
    private readonly GatewayServiceConfigurationProvider configProvider;
    private readonly IConfiguration configuration;
    private readonly GatewayServiceApi apiClient;
    private readonly ILogger<HomeController> logger;

    public HomeController(
        GatewayServiceConfigurationProvider configProvider,
        IConfiguration configuration,
        GatewayServiceApi gatewayServiceApi,
        ILogger<HomeController> logger)
    {
        this.configProvider = configProvider;
        this.configuration = configuration;
        this.apiClient = gatewayServiceApi;
        this.logger = logger;
    }

    [HttpGet("")]
    public async Task<IActionResult> Index()
    {
        // A missing setting defaults to false, so the page stays enabled unless the setting turns
        // it off.
        var disableRootPage = configuration.GetValue<bool>(DisableRootPageSettingsKey, false);
        if (disableRootPage) return Ok();

        return await Home();
    }

    [HttpGet("Home")]
    public async Task<IActionResult> Home()
    {
        var viewModel = await BuildViewModel();
        // The view name is given explicitly, so the Index view is rendered whether the request
        // came through Index or Home.
        return View("Index", viewModel);
    }

    private async Task<IndexPageViewModel> BuildViewModel()
    {
        var viewModel = new IndexPageViewModel()
        {
            AppConfigured = configProvider.IsAppConfigured,
            AppConfiguration = Mappings.Map<GatewayServiceConfigurationViewModel>(configProvider.Config),
        };

        if (viewModel.AppConfigured)
        {
            // Follows the same ping-and-catch steps as StatusController, but puts the message on
            // the view model instead of a health response.
            try
            {
                var result = await apiClient.Ping();
                result.EnsureSuccess();
            }
            catch (Exception ex)
            {
                string message = $"Could not communicate with QuasaRia Server at {configProvider.Config.ServerAddress}";
                logger.LogError(ex, message);
                viewModel.ErrorMessage = message;
            }
        }

        return viewModel;
    }
}
