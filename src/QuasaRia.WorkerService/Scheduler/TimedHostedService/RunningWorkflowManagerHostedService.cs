/*
 * Ties the singleton RunningWorkflowManager to the host's lifetime: host start and stop call its
 * Start and Stop synchronously and report completion at once, so StartAsync returns only after
 * Start has returned.
 */
using QuasaRia.WorkerService.Services;
using Microsoft.Extensions.Hosting;

namespace QuasaRia.Scheduler.TimedHostedService;

public class RunningWorkflowManagerHostedService : IHostedService
{
    private readonly RunningWorkflowManager runningWorkflowManager;

    public RunningWorkflowManagerHostedService(RunningWorkflowManager runningWorkflowManager)
    {
        this.runningWorkflowManager = runningWorkflowManager;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        runningWorkflowManager.Start();
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        runningWorkflowManager.Stop();
        return Task.CompletedTask;
    }
}
