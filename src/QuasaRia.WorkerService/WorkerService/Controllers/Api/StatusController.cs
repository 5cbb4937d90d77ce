/*
 * Serves the worker's status endpoints. Health reports the ids of workflows waiting in the shared
 * RunningWorkflowManager and the id of the one running. TestConfig checks posted credentials
 * against the server through QuasaRiaServerAccessChecker and the injected apiConnection. The
 * credential test's outcome, including any exception, is returned in a TestConfigResponse body
 * rather than as an error status code.
 */
using QuasaRia.Core.ApiClient;
using QuasaRia.Core.ApiClient.Login;
using QuasaRia.Core.ApiClient.WorkerServices;
using QuasaRia.Core.QuasaRiaServerApi;
using QuasaRia.Core.GenericClasses;
using QuasaRia.Core.Scheduler;
using QuasaRia.Core.Scheduler.Models;
using QuasaRia.Core.Security;
using QuasaRia.WorkerService.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace QuasaRia.WorkerService.Controllers.Api;

[Route("Api/[controller]/[action]")]
[ApiController]
public class StatusController : ControllerBase
{
    private readonly RunningWorkflowManager runningWorkflowManager;
    private readonly QuasaRiaServerApiConnection apiConnection;
    private readonly ILogger<StatusController> logger;

    public StatusController(RunningWorkflowManager runningWorkflowManager,
                            QuasaRiaServerApiConnection apiConnection,
                            ILogger<StatusController> logger)
    {
        this.runningWorkflowManager = runningWorkflowManager;
        this.apiConnection = apiConnection;
        this.logger = logger;
    }

    [HttpGet]
    public ActionResult<HealthCheckModel> Health()
    {
        // QueuedWorkflows is copied to a list at this moment. A workflow stays in the manager's
        // queue while it runs, so the running id also appears in this list until the run ends.
        var result = new HealthCheckModel
        {
            QueuedWorkflows = runningWorkflowManager.QueuedWorkflows.ToList(),
            RunningWorkflowScheduledWorkflowId = runningWorkflowManager.RunningWorkflowScheduledWorkflowId,
        };

        return Ok(result);
    }

    /// <summary>
    /// Called by the Web QuasaRia to Test the credentials
    /// </summary>
    [HttpPost]
    public async Task<ActionResult<TestConfigResponse>> TestConfig(TestConfigRequest request)
    {
        var config = await BuildTestConfigModelAsync(request.CredentialsModel);
        return Ok(config);
    }

    /// <summary>
    /// Success mirrors the validation result, and ErrorMessage is filled only when validation
    /// reports an error. Any exception is logged and turned into Success false with the exception
    /// message appended, so the caller gets a response body either way.
    /// </summary>
    private async Task<TestConfigResponse> BuildTestConfigModelAsync(CredentialsModel model)
    {
        logger.LogInformation("Testing the provided config against Server: {QuasaRiaServerBaseUrl}", model.QuasaRiaServerBaseUrl);
        var result = new TestConfigResponse();

        try
        {
            var validateConnectionResult = await QuasaRiaServerAccessChecker.Validate(model, apiConnection);
            result.Success = validateConnectionResult.IsSuccess;

            if (validateConnectionResult.IsError)
            {
                result.ErrorMessage = validateConnectionResult.ErrorMessage;
            }
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Testing the provided credentials failed.");
            result.Success = false;
            result.ErrorMessage = "Testing the provided credentials failed: " + ex.Message;
        }

        return result;
    }
}
