/*
 * Starts a long-running rebuild of the gateway's working database and lets callers poll its
 * progress. Begin queues the work through AsyncHelper.FireAndForget and answers at once. Callers
 * later read the state held by ProcessingStateManager through GetProcessState, which maps it to a
 * ProcessingStateModel. Both endpoints require the custom gateway authentication scheme.
 */
using QuasaRia.Core.Helpers;
using QuasaRia.GatewayService.Models;
using QuasaRia.GatewayService.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using QuasaRia.Core.ClassMappings;
using QuasaRia.Core.Gateway.Models;
using QuasaRia.Core.Gateway.Helpers;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway.Models;
using QuasaRia.GatewayService.Middleware;

namespace QuasaRia.GatewayService.Controllers.Api;

[Route("[controller]")]
[ApiController]
[Authorize(AuthenticationSchemes = CustomAuthenticationHandler.AuthScheme)]
public class DatabaseReinitializerController : ControllerBase
{
    private readonly ProcessingStateManager processingStateManager;
    private readonly IServiceScopeFactory serviceScopeFactory;
    private readonly ILogger<DatabaseReinitializerController> logger;

    public DatabaseReinitializerController(
        ProcessingStateManager processingStateManager,
        IServiceScopeFactory serviceScopeFactory,
        ILogger<DatabaseReinitializerController> logger)
    {
        this.processingStateManager = processingStateManager;
        this.serviceScopeFactory = serviceScopeFactory;
        this.logger = logger;
    }

    [HttpPost("Begin")]
    public IActionResult Begin([FromBody] GatewayInitialisationCommandModel model)
    {
        var result = new DataSourceResultModel() { Success = true };

        try
        {
            // The result only reports whether the work could be queued. It says nothing about
            // whether the reinitialization itself succeeds, which must be polled through
            // GetProcessState.
            BeginDatabaseReinitialization(model);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to start initialise working db from ERP.");
            result.Message = $"Datasource initialisation failed. Reason: {ex.Message}";
            result.Success = false;
        }

        return Ok(result);
    }

    [HttpGet("GetProcessState/{jobId}")]
    public IActionResult GetProcessState(string jobId)
    {
        var result = processingStateManager.ReadState(jobId);
        var resultModel = Mappings.Map<ProcessingStateModel>(result);
        // The doubled braces in the interpolated string produce literal {JobId} and {State}
        // placeholders, which the logger fills from jobId and result.State as structured values.
        logger.LogDebug($"Reading State of Job {{JobId}} State:{{State}}", jobId, result.State);
        return Ok(resultModel);
    }

    private void BeginDatabaseReinitialization(GatewayInitialisationCommandModel model)
    {
        AsyncHelper.FireAndForget(async () =>
        {
            // A new DI scope is created inside the background delegate because the request's own
            // scope can be disposed once Begin has returned. The using statement disposes the new
            // scope after ProcessAsync completes.
            using var serviceScope = serviceScopeFactory.CreateScope();

            var databaseReinitializationService = serviceScope.ServiceProvider.GetRequiredService<DatabaseReinitializationService>();

            await databaseReinitializationService.ProcessAsync(model);
        });
    }
}
