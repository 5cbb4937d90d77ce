/*
 * Describes one run of a scheduled workflow: which workflow and worker service, when it was
 * scheduled and finished, its status, the serialized workflow, and a run-now flag.
 */
using System;
using QuasaRia.Core.Scheduler;

namespace QuasaRia.Core.ApiClient.Models.Scheduler {
    public class WorkflowResultApiModel {

        public Guid Id { get; set; }

        public Guid ScheduledWorkflowId { get; set; }

        public string WorkerService { get; set; }

        public DateTime DateScheduled { get; set; }

        public DateTime DateFinished { get; set; }

        public WorkflowStatus Status { get; set; }

        public string SerializedWorkflow { get; set; }
        public bool RunNow { get; set; }
    }
}
