/*
 * Provides anonymous health and connectivity checks. The root GET returns the configured service
 * name and, when the service is configured, pings the server through GatewayServiceApi. A failed
 * ping adds an error message to the response. An unconfigured service gets a model that carries
 * only an explanatory error. TestSQLConnection builds a temporary SQL Server connection from the
 * posted settings and reports whether it can connect.
 */
using QuasaRia.Core.ApiClient.GatewayServices;
using QuasaRia.Core.Data.Connections.DatabaseConnections.SqlServer;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway.Models;
using QuasaRia.Core.Gateway.Models;
using QuasaRia.GatewayService.Middleware;
using QuasaRia.GatewayService.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace QuasaRia.GatewayService.Controllers.Api;

[Route("[controller]")]
[ApiController]
[AllowAnonymous]
public class StatusController : ControllerBase
{
    private readonly GatewayServiceConfigurationProvider configProvider;
    private readonly GatewayServiceApi apiClient;
    private readonly ILogger<StatusController> logger;

    public StatusController(
        GatewayServiceConfigurationProvider configProvider,
        GatewayServiceApi apiClient,
        ILogger<StatusController> logger)
    {
        this.configProvider = configProvider;
        this.apiClient = apiClient;
        this.logger = logger;
    }

    [HttpGet("")]
    public async Task<IActionResult> Get()
    {
        var response = await BuildResponseModel();
        return Ok(response);
    }

    [HttpPost("[action]")]
    public IActionResult TestSQLConnection(
        [FromBody] GatewayDataSourceSQLServerModel model)
    {
        var result = new DataSourceResultModel();

        // Connecting to master means the test needs only a reachable server and valid credentials,
        // not any particular application database.
        SqlServerDatabaseConnection sqlDataSource = new()
        {
            AuthenticationType = model.AuthenticationType,
            DataSource = model.DataSource,
            DatabaseName = "master",
            Username = model.Username,
            ConnectTimeout = model.ConnectTimeout,
            EncryptedPassword = model.EncryptedPassword,
            SSLEncryptConnection = model.SSLEncryptConnection,
            TrustSSLServerCertificate  = model.TrustSSLServerCertificate,
        };
        
        // Success starts as true and is cleared only when the test status is anything other than
        // OK.
        result.Success = true;
        var testResult = sqlDataSource.TestDataSource();

        if (testResult.Status != DataSourceStatus.OK)
        {
            // The exception can be null on a failed status, and then the text ends empty after
            // "Reason: ".
            result.Message = $"Test Failed! Reason: {testResult.Exception?.Message}";
            result.Success = false; 
        }

        return Ok(result);
    }

    private async Task<GatewayServiceHealthCheckModel> BuildResponseModel()
    {
        if (configProvider.IsAppConfigured)
        {
            var response = new GatewayServiceHealthCheckModel()
            {
                ServiceName = configProvider.Config.Name
            };

            try
            {
                // Whether the ping throws or EnsureSuccess raises a failure, control lands in the
                // catch, which keeps ServiceName set and adds the error message.
                var result = await apiClient.Ping();
                result.EnsureSuccess();
            }
            catch (Exception ex)
            {
                string message = $"Could not communicate with QuasaRia Server at {configProvider.Config.ServerAddress}";
                logger.LogError(ex, message);
                response.ErrorMessage = message;
            }

            return response;
        }

        // Reached only when IsAppConfigured is false, so ServiceName is left unset.
        return new GatewayServiceHealthCheckModel()
        {
            ErrorMessage = "The QuasaRia Gateway Service has not been configured yet.",
        };
    }
}
