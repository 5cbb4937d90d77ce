/*
 * Reports a new status for the workflow run with the given result id.
 */
using System;
using QuasaRia.Core.Scheduler;

namespace QuasaRia.Core.ApiClient.Models.Scheduler {
    public class WorkflowResultStatusChangedApiModel {
        public Guid WorkflowResultId { get; set; }

        public WorkflowStatus Status { get; set; }
    }
}
