/*
 * Reports that the workflow run with the given result id ended, with its finish time and final
 * status.
 */
using System;
using QuasaRia.Core.Scheduler;

namespace QuasaRia.Core.ApiClient.Models.Scheduler {
    public class WorkflowResultFinishedApiModel {
        public Guid WorkflowResultId { get; set; }

        public DateTime DateFinished { get; set; }

        public WorkflowStatus Status { get; set; }
    }
}
