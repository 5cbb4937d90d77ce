/*
 * Record of one scheduled workflow run. It starts in the waiting-to-send state with both dates set
 * to the UTC time of creation. An extension classifies statuses as in progress or not.
 */
using System;

namespace QuasaRia.Core.Scheduler
{
	public class WorkflowResult
	{
		public Guid Id { get; set; }
		public Guid ScheduledWorkflowId { get; set; }
		public string SerializedWorkflow { get; set; }
		public string WorkerService { get; set; }
		public bool RunNow { get; set; }

		public DateTime DateScheduled { get; set; } = DateTime.UtcNow;
		public DateTime DateFinished { get; set; } = DateTime.UtcNow;
		public WorkflowStatus Status { get; set; } = WorkflowStatus.WaitingToSendToWorkerService;
	}

	public static class WorkflowStatusExtensions
	{
		public static bool InProgress(this WorkflowStatus status)
		{
			// True only for waiting to send, queued on the worker service, and running; every
			// other status counts as not in progress.
			return status == WorkflowStatus.WaitingToSendToWorkerService
				|| status == WorkflowStatus.QueuedOnWorkerService
			    || status == WorkflowStatus.Running;
		}
	}
}
