/*
 * Queues workflow run requests and executes them one at a time on a background loop. Start
 * launches ProcessQueueAsync, which polls every five seconds, picks the earliest due request and
 * awaits RunWorkflow. RunWorkflow records the running id and a fresh cancellation token, runs
 * RunWorkflowService in a new service scope, and afterwards removes the request and clears the
 * running state. The queue, running id and token are shared with controller threads under
 * syncRoot. Stop clears the queue, cancels the current run and signals the loop to exit.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Dates;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Scheduler.Models;
using QuasaRia.Core.Threading;
using QuasaRia.Web.Core.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace QuasaRia.WorkerService.Services;

public class RunningWorkflowManager : IDisposable
{
    private readonly IServiceProvider serviceProvider;
    private readonly ICurrentDateProvider currentDateProvider;
    private readonly ILogger<RunningWorkflowManager> logger;

    private Task workflowTask;

    private readonly TimeSpan PollingInterval = TimeSpan.FromSeconds(5);

    /// <summary>
    /// Guards queuedWorkflows, the running id and the cancellation token. C# locks are reentrant,
    /// which CancelRunningWorkflow relies on when it calls CancelWorkflow while already holding
    /// this lock.
    /// </summary>
    private readonly object syncRoot = new();

    /// <summary>
    /// Requests stay in this list while they run and leave it only when RunWorkflow finishes, when
    /// a cancel removes them before they start, or when Stop clears the list.
    /// </summary>
    private readonly List<RunWorkflowModel> queuedWorkflows = new();

    private readonly ManualResetEvent stopSignal = new ManualResetEvent(false);

    public RunningWorkflowManager(IServiceProvider serviceProvider,
                                  ICurrentDateProvider currentDateProvider,
                                  ILogger<RunningWorkflowManager> logger)
    {
        this.serviceProvider = serviceProvider;
        this.currentDateProvider = currentDateProvider;
        this.logger = logger;
    }

    public Guid? RunningWorkflowScheduledWorkflowId { get; set; }

    public bool IsRunningWorkflow => RunningWorkflowScheduledWorkflowId.HasValue;

    public IEnumerable<Guid> QueuedWorkflows => queuedWorkflows.Select(w => w.ScheduledWorkflowId);

    public void Start()
    {
        logger.LogInformation("Received start signal.");

        lock (syncRoot)
        {
            Contract.Requires(workflowTask == null, "workflowTask has already started.");

            // StartNew with an async delegate returns a Task<Task>. Unwrap yields a task that
            // completes only when the whole loop ends, and that is the task Stop waits on.
            workflowTask = Task
                .Factory.StartNew(ProcessQueueAsync, TaskCreationOptions.LongRunning)
                .Unwrap();

        }
    }

    public void Stop()
    {
        if (workflowTask == null)
        {
            return;
        }

        Contract.Requires(!workflowTask.IsCompleted, $"Call to {nameof(Stop)} but the {nameof(workflowTask)} has status: {Enum.GetName(workflowTask.Status)}.");

        logger.LogInformation("Received stop signal.");

        lock (syncRoot)
        {
            queuedWorkflows.Clear();
            CancelRunningWorkflow();

            stopSignal.Set();
        }

        // Waits up to ten seconds for the loop to end. A workflow that keeps running after its
        // token is cancelled can hold the task past this limit, and Stop then only logs a warning.
        var stopped = workflowTask.Wait(TimeSpan.FromSeconds(10));

        if (!stopped)
        {
            logger.LogWarning("A workflowTask did not stop in the alotted time.");
        }
        else
        {
            logger.LogInformation("Stopped long running task.");
        }
    }

    public void QueueWorkflow(RunWorkflowModel model)
    {
        logger.LogDebug("Attempting to queue workflow {ScheduledWorkflowId}", model.ScheduledWorkflowId);

        lock (syncRoot)
        {
            queuedWorkflows.Add(model);
        }

        logger.LogDebug("Queued workflow {ScheduledWorkflowId}", model.ScheduledWorkflowId);
    }

    public void CancelWorkflow(Guid workflowId)
    {
        lock (syncRoot)
        {
            // A matching running id cancels its token but leaves the request queued; RunWorkflow's
            // finally block removes it. A queued id is simply removed, and an unknown id changes
            // nothing.
            if (RunningWorkflowScheduledWorkflowId == workflowId)
            {
                logger.LogInformation("Cancelling the current running workflow");
                runningWorkflowCancellationToken.Cancel();
            }
            else
            {
                var queuedWorkflowItem = queuedWorkflows.FirstOrDefault(w => w.ScheduledWorkflowId == workflowId);
                if (queuedWorkflowItem != null)
                {
                    queuedWorkflows.Remove(queuedWorkflowItem);
                }
            }
        }
    }

    public void CancelRunningWorkflow()
    {
        lock (syncRoot)
        {
            if (IsRunningWorkflow)
            {
                CancelWorkflow(RunningWorkflowScheduledWorkflowId.Value);
            }
        }
    }

    /// <summary>
    /// Non-null only between the two locked blocks in RunWorkflow, and assigned together with
    /// RunningWorkflowScheduledWorkflowId. So whenever CancelWorkflow sees the id match, this token
    /// is set.
    /// </summary>
    ThreadCancellationToken runningWorkflowCancellationToken;

    private async Task ProcessQueueAsync()
    {
        var stopping = false;

        while (!stopping)
        {
            RunWorkflowModel workflow;

            lock (syncRoot)
            {
                // A request is eligible if it is due before now or marked RunNow, and the earliest
                // DateScheduled wins. For example, with one request scheduled five minutes ago and
                // another two minutes ahead, only the first runs on this pass. A RunNow request
                // counts as due even if its DateScheduled lies ahead.
                workflow = queuedWorkflows
                    .Where(w => w.DateScheduled < currentDateProvider.UtcNow || w.RunNow)
                    .OrderBy(w => w.DateScheduled)
                    .FirstOrDefault();
            }

            if (workflow != null)
            {
                Contract.Requires(!IsRunningWorkflow, "A workflow is already running or has not completed properly.");

                // The loop awaits the run, so the next poll starts only after it ends and then
                // waits up to one more polling interval.
                await RunWorkflow(workflow);
            }

            // Trigger the loop every so often to prevent lock contention
            stopping = stopSignal.WaitOne(PollingInterval);
        }
    }

    private async Task RunWorkflow(RunWorkflowModel model)
    {
        using (logger.BeginScope("ScheduledWorkflowId", model.ScheduledWorkflowId))
        {
            logger.LogDebug("Starting workflow");

            try
            {
                lock (syncRoot)
                {
                    RunningWorkflowScheduledWorkflowId = model.ScheduledWorkflowId;
                    runningWorkflowCancellationToken = new ThreadCancellationToken();
                }

                // A new async scope per run gives RunWorkflowService and its dependencies fresh
                // scoped instances. InjectScopeForCurrentContext attaches that scope to the
                // current context, and the inner finally detaches it before the scope is disposed.
                await using (var serviceScope = serviceProvider.CreateAsyncScope())
                {
                    var iocContainerProvider = serviceScope.ServiceProvider.GetRequiredService<IocContainerProvider>();
                    iocContainerProvider.InjectScopeForCurrentContext();

                    try
                    {
                        var runWorkflowService = serviceScope.ServiceProvider.GetRequiredService<RunWorkflowService>();
                        await runWorkflowService.RunAsync(model, runningWorkflowCancellationToken);
                    }
                    finally
                    {
                        iocContainerProvider.ClearScopeForCurrentContext();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to start the workflow.");
            }
            finally
            {
                lock (syncRoot)
                {
                    // The finished request is removed whether the run succeeded, failed or was
                    // cancelled, so it is not run again.
                    queuedWorkflows.Remove(model);
                    runningWorkflowCancellationToken = null;
                    RunningWorkflowScheduledWorkflowId = null;
                }

                logger.LogDebug("Finished running the workflow.");
            }
        }
    }

    public void Dispose()
    {
        var workflowTaskHasBeenStarted = workflowTask != null;

        if (workflowTaskHasBeenStarted && !workflowTask.IsCompleted)
        {
            logger.LogWarning("Received Dispose call before Workflow has stopped.");
            Stop();
        }

        stopSignal.Dispose();

        if (workflowTask?.IsCompleted ?? false)
        {
            workflowTask.Dispose();
        }
        else
        {
            logger.LogWarning("Failed to Dispose workflowTask as it was not in a Completed state.");
        }
    }
}
