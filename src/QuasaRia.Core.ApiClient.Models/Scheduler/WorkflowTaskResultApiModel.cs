/*
 * Records one task inside a workflow run, linked by ScheduledWorkflowResultId, with its start and
 * finish times and any exception details.
 */
using System;

namespace QuasaRia.Core.ApiClient.Models.Scheduler {
    public class WorkflowTaskResultApiModel {
        public Guid Id { get; set; }

        public Guid ScheduledWorkflowResultId { get; set; }

        public Guid TaskId { get; set; }

        public string TaskDescription { get; set; }

        public DateTime DateStarted { get; set; }

        public DateTime DateFinished { get; set; }

        public string ExceptionDetails { get; set; }
    }
}
