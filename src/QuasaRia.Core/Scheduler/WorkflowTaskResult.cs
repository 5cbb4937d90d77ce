/*
 * Record of one task within a workflow run, linked to the run by ScheduledWorkflowResultId, with
 * start and finish times and any exception details.
 */
using System;
using QuasaRia.Core.CommonInterfaces;

namespace QuasaRia.Core.Scheduler
{
	public class WorkflowTaskResult : IHasId
	{
		public Guid Id { get; set; }
		public Guid ScheduledWorkflowResultId { get; set; }

		public Guid TaskId { get; set; }
		public string TaskDescription { get; set; }

		public DateTime DateStarted { get; set; }
		public DateTime DateFinished { get; set; }
		public string ExceptionDetails { get; set; }

	}
}
