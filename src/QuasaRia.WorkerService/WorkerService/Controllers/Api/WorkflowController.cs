/*
 * Accepts start and cancel requests for workflows and hands them to the shared
 * RunningWorkflowManager, which queues them and runs them in the background.
 */
using QuasaRia.Core.ApiClient.Models;
using QuasaRia.Core.Scheduler.Models;
using QuasaRia.WorkerService.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace QuasaRia.WorkerService.Controllers.Api;

[Route("Api/[controller]")]
[ApiController]
public class WorkflowController : ControllerBase
{
    private readonly RunningWorkflowManager runningWorkflowManager;

    public WorkflowController(RunningWorkflowManager runningWorkflowManager)
    {
        this.runningWorkflowManager = runningWorkflowManager;
    }

    [HttpPost("[action]")]
    public IActionResult Start([FromBody] RunWorkflowModel model)
    {
        // Ids left at their default value are rejected before queuing. A valid request returns 202
        // Accepted because the run only begins once the manager's polling loop picks it up.
        if (model.ScheduledWorkflowId == default)
        {
            return BadRequest("ScheduledWorkflowId is missing.");
        }

        if (model.WorkflowResultId == default)
        {
            return BadRequest("WorkflowResultId is missing.");
        }

        runningWorkflowManager.QueueWorkflow(model);
        return Accepted();
    }

    [HttpPost("[action]")]
    public IActionResult Cancel([FromBody] CancelWorkflowModel model)
    {
        // An id that is neither running nor queued changes nothing and still answers 200 OK.
        runningWorkflowManager.CancelWorkflow(model.ScheduledWorkflowId);
        return Ok();
    }

    [HttpPost("[action]")]
    public IActionResult CancelAny()
    {
        runningWorkflowManager.CancelRunningWorkflow();
        return Ok();
    }
}
