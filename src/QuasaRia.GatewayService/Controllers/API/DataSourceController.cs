/*
 * Handles gateway data-source commands: testing ERP authentication, deleting the local working
 * database, reading table metadata and running queries. Each action first resolves a table manager
 * from the posted command through GatewayLocalTableManagerHelper and then hands the work to that
 * manager. Authentication tests and deletions always answer 200 with a DataSourceResultModel whose
 * Success and Message describe the outcome. Metadata and query failures return 400 responses
 * instead. Every failure is logged before the response is built.
 */
using QuasaRia.Core.ApiClient.GatewayServices;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway.Models;
using QuasaRia.Core.Gateway.Models;
using QuasaRia.GatewayService.Middleware;
using QuasaRia.GatewayService.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace QuasaRia.GatewayService.Controllers.API;

/// <summary>
/// Actions require the custom gateway scheme, which checks that the server API connection is
/// configured and still authenticated. TestAuthentication opts out of that check.
/// </summary>
[Authorize(AuthenticationSchemes = CustomAuthenticationHandler.AuthScheme)]
[ApiController]
[Route("[controller]/[action]")]
public class DataSourceController : ControllerBase
{
    private readonly ILogger<DataSourceController> logger;

    public DataSourceController(ILogger<DataSourceController> logger)
    {
        this.logger = logger;
    }

    [HttpPost]
    [AllowAnonymous]
    public async Task<IActionResult> TestAuthentication([FromBody] GatewayCommandModel model)
    {
        var result = new DataSourceResultModel();

        try
        {
            // If resolving the manager or authenticating throws, the catch swaps the result for a
            // failure message that carries the exception text. Callers therefore get a result
            // object rather than an error status.
            var gatewayManager = await GatewayLocalTableManagerHelper.GetIntegratedTableManager(model);
            result = await gatewayManager.ApiIntegration.Authenticate();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to authenticate with ERP.");
            result.Message = $"Test Failed! Reason: {ex.Message}";
            result.Success = false;
        }

        return Ok(result);
    }

    [HttpPost]
    public async Task<IActionResult> Delete([FromBody] GatewayCommandModel model)
    {
        var result = new DataSourceResultModel();

        try
        {
            var gatewayManager = await GatewayLocalTableManagerHelper.GetIntegratedTableManager(model);
            // Success is set only after Delete returns without throwing.
            gatewayManager.Delete();
            result.Success = true;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to delete working db.");
            result.Message = $"Datasource Deletion Failed! Reason: {ex.Message}";
            result.Success = false;
        }

        return Ok(result);
    }

    [HttpPost]
    public async Task<IActionResult> TableMetadata([FromBody] GatewayEntityInfoCommandModel model)
    {
        try
        {
            var gatewayManager = await GatewayLocalTableManagerHelper.GetIntegratedTableManager(model);

            var result = gatewayManager.GetTableMetaDataFromSQLServer(model);
            return Ok(result);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed retrieving entity info.");
            // The exception object itself is sent as the 400 body.
            return BadRequest(ex);
        }
    }

    [HttpPost]
    public async Task<IActionResult> ExecuteQuery([FromBody] GatewayQueryCommandModel model)
    {
        try
        {
            var gatewayManager = await GatewayLocalTableManagerHelper.GetIntegratedTableManager(model);
            var result = await gatewayManager.ExecuteQuery(model);

            return Ok(result);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to execute query.");
            // Builds a problem-details 400 response with the exception message as the detail, the
            // gateway identifier as the instance and a fixed title.
            return Problem(ex.Message, model.GatewayIdentifier, 400, "Error whilst executing query");
        }
    }
}
