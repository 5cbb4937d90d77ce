/*
 * Runs one scheduled workflow on a worker. It first reports the run to the server as Running, then
 * executes each task in list order, and records and uploads every task result. At the end it
 * reports an overall status. RunWorkflow stores its arguments in a field that every other method
 * here reads. A failing task stops the loop unless it allows continuing on error. Cancellation is
 * checked before each task and ends the loop without raising an error. Any failed server call
 * throws a plain Exception.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using QuasaRia.Core.ApiClient;
using QuasaRia.Core.ApiClient.Models.Scheduler;
using QuasaRia.Core.ApiClient.WorkerServices;
using QuasaRia.Core.Dates;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Scheduler.Models.Results;
using QuasaRia.Core.Scheduler.Tasks;
using Microsoft.Extensions.Logging;

namespace QuasaRia.Core.Scheduler
{
	public class ScheduledWorkflowEngine
	{
		private readonly ICurrentDateProvider currentDateProvider;

	    private readonly WorkerServiceApi workerServiceApi;

		private readonly ILogger<ScheduledWorkflowEngine> logger;

		/// <summary>
		/// Set by RunWorkflow and read by every private method; it stays null until the first run.
		/// </summary>
		private WorkflowRunArgs runArgs;
		public ScheduledWorkflowEngine(ICurrentDateProvider currentDateProvider, 
			WorkerServiceApi workerServiceApi, ILogger<ScheduledWorkflowEngine> logger)
		{
			this.currentDateProvider = currentDateProvider;
			this.workerServiceApi = workerServiceApi;
			this.logger = logger;
		}

		public void RunWorkflow(WorkflowRunArgs runArgs)
		{
			// Run all sub tasks in the ScheduledWorkflow.

			// Stop the loop of sub tasks if a task failed, unless the task has ContinueOnError set to true.
			this.runArgs = runArgs;
			try
			{
				ChangeWorkflowStatus(runArgs.WorkflowResult.Id, WorkflowStatus.Running);

				ScheduledWorkflow scheduledWorkflow = runArgs.WorkflowResult.ScheduledWorkflow;
				logger.LogDebug($"RunWorkflow: Running workflow {scheduledWorkflow.Name}. Found {scheduledWorkflow.Tasks.Count} tasks to process.");
				foreach (WorkflowTask task in scheduledWorkflow.Tasks)
				{
					// Throws OperationCanceledException once cancellation is requested. The catch
					// below turns that into a normal finish, which CalculateRunStatus then marks
					// as Cancelled.
					runArgs.ThreadCancellationToken.CancellationToken.ThrowIfCancellationRequested();
					using (logger.BeginScope("TaskId", task.Id))
					{
						logger.LogDebug("Running task {TaskName} {TaskDescription}", task.GetType().Name, task.Description);
						// RunTask does not let a task's exception escape; the failure travels in
						// the result, which is uploaded before the stop decision is made.
						WorkflowTaskResultModel taskResult = RunTask(task);
						ProcessFinishedTask(taskResult);
						if (ShouldStopWorkflow(taskResult))
						{
							break;
						}
					}
				}
				logger.LogInformation("The scheduled workflow has finished successfully: '{name}'", scheduledWorkflow.Name);
			}
			catch (OperationCanceledException)
			{
				logger.LogDebug("ShouldContinueWorkflow: workflow has been cancelled.");
			}
			// Reached after success, after a stopping failure or after a cancellation. It is not
			// reached when ChangeWorkflowStatus or ProcessFinishedTask throws, because those
			// exceptions leave the method before this line.
			FinishScheduledWorkflow();
		}

		private WorkflowTaskResultModel RunTask(WorkflowTask task)
		{
			WorkflowTaskResultModel taskResult = new WorkflowTaskResultModel
			{
				Task = task,
				ScheduledWorkflowResult = runArgs.WorkflowResult,
				DateStarted = currentDateProvider.UtcNow,
			};
			try
			{
				logger.LogDebug("Starting {Task}", task.GetType().Name);
				// Any exception is stored as text in ExceptionDetails instead of being rethrown,
				// and Result stays unset.
				taskResult.Result = task.Execute(runArgs);
			}
			catch (Exception e)
			{
				logger.LogError(e, $"Task {task.GetType().Name} with description '{task.Description}' threw an exception.");
				taskResult.ExceptionDetails = e.ToString();
			}
			finally
			{
				logger.LogDebug("Finished {Task}", task.GetType().Name);
				// Set in finally, so the finish time is recorded whether Execute returned or
				// threw.
				taskResult.DateFinished = currentDateProvider.UtcNow;
			}
			return taskResult;
		}

		private void ProcessFinishedTask(WorkflowTaskResultModel taskResult)
		{
			// A task that finished while cancellation was requested gets a cancellation message,
			// unless it already holds an exception.
			if (runArgs.ThreadCancellationToken.IsCancellationRequested && string.IsNullOrEmpty(taskResult.ExceptionDetails))
			{
				taskResult.ExceptionDetails = "Workflow was cancelled.";
			}

			// Add entry to database.
			runArgs.WorkflowResult.AddTaskResult(taskResult);
			WorkflowTaskResultApiModel newModel = ClassMappings.Mappings.Map<WorkflowTaskResultApiModel>(taskResult);
			QuasaRiaServerApiResult<NullApiResult> createTaskRunResultEntryApiResult = workerServiceApi.CreateTaskRunResultEntry(newModel);

			if (createTaskRunResultEntryApiResult.ResultOk == false)
			{
				string message = createTaskRunResultEntryApiResult.GetErrorMessage("Failed to create a TaskRunResult entry");

				logger.LogError($"Could not report task result back to QuasaRia Server for task {newModel.TaskId}.  Error: {message}");
				throw new Exception(message);
			}
		}

		private void FinishScheduledWorkflow()
		{
			WorkflowResultModel workflowResult = runArgs.WorkflowResult;
			// Calculated here, after all task results have been added.
			workflowResult.Status = CalculateRunStatus();
			workflowResult.DateFinished = currentDateProvider.UtcNow;
			QuasaRiaServerApiResult<NullApiResult> markAsFinishedApiResult = workerServiceApi.MarkScheduledWorkflowRunFinished(workflowResult.Id, workflowResult.DateFinished, workflowResult.Status);
			// Unlike the other server calls, a result that requires login also counts as a failure
			// here.
			if (markAsFinishedApiResult.ResultOk == false || markAsFinishedApiResult.RequiresLogin)
			{
				throw new Exception(markAsFinishedApiResult.GetErrorMessage("Failed to mark the ScheduledWorkflow run as finished"));
			}
		}
		
		private void ChangeWorkflowStatus(Guid workflowResultId, WorkflowStatus workflowStatus)
		{
			WorkflowResultStatusChangedApiModel workflowResultStatusChangedApiModel = new WorkflowResultStatusChangedApiModel
			{
				WorkflowResultId = workflowResultId,
				Status = workflowStatus,
			};
			QuasaRiaServerApiResult<NullApiResult> workflowStatusChangedApiResult = workerServiceApi.ChangeWorkflowStatus(workflowResultStatusChangedApiModel);
			if (workflowStatusChangedApiResult.ResultOk == false)
			{
				throw new Exception(workflowStatusChangedApiResult.GetErrorMessage($"Failed to update the workflow status to {workflowStatus}."));
			}

		}
		
		private WorkflowStatus CalculateRunStatus()
		{
			WorkflowStatus workflowStatus;
			// Cancellation outranks errors. One failed task plus a cancel request gives Cancelled.
			// One failed task that allowed continuing, with no cancel request, gives Error.
			if (runArgs.ThreadCancellationToken.IsCancellationRequested)
			{
				// Mark as cancelled
				workflowStatus = WorkflowStatus.Cancelled;
			}
			else if (runArgs.WorkflowResult.TaskRunResults.Any(x => x.Success == false))
			{
				workflowStatus = WorkflowStatus.Error;
			}
			else
			{
				workflowStatus = WorkflowStatus.Success;
			}
			return workflowStatus;
		}

		private bool ShouldStopWorkflow(WorkflowTaskResultModel taskRunResult)
		{
			bool stopTasks = false;

			// A failed task with ContinueOnError set lets the loop go on, but its failure still
			// makes the final status Error.
			if (taskRunResult.Success == false && taskRunResult.Task.ContinueOnError == false)
			{
				logger.LogDebug("ShouldContinueWorkflow: workflow is stopping due to an error: " + taskRunResult.ExceptionDetails);
				stopTasks = true;
			}

			return stopTasks;
		}
	}
}
