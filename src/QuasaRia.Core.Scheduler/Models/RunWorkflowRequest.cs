using QuasaRia.Core.Contracts;
using QuasaRia.Core.Serialization;
using Newtonsoft.Json;
using System;

namespace QuasaRia.Core.Scheduler.Models
{
    /// <summary>
    /// Identifies the scheduled workflow to cancel by its id.
    /// </summary>
    public class CancelWorkflowModel
    {
        public Guid ScheduledWorkflowId { get; set; }
    }

    /// <summary>
    /// Message to cancel a running workflow.
    /// </summary>
    public class CancelWorkflowRequest : SchedulerRequest
    {
        /// <inheritdoc/>
        public override string ToString() => $"Cancel Workflow Request for Scheduled Workflow {WorkflowId}";
    }

    /// <summary>
    /// Holds the server base URL and access token passed with run and test-config requests.
    /// </summary>
    [JsonObject]
    public class CredentialsModel
    {
        public string QuasaRiaServerBaseUrl { get; set; }
        public string AccessToken { get; set; }
    }

    /// <summary>
    /// Reports the workflow currently running, if any, and the ids of queued workflows.
    /// </summary>
    [JsonObject]
    public class HealthCheckModel
    {
        /// <summary>
        /// Null when no workflow is running.
        /// </summary>
        public Guid? RunningWorkflowScheduledWorkflowId { get; set; }

        public System.Collections.Generic.List<System.Guid> QueuedWorkflows { get; set; }
    }

    /// <summary>
    /// Flat form of a run request, carrying credentials alongside the serialized workflow.
    /// </summary>
    [JsonObject]
    public class RunWorkflowModel
    {
        public Guid ScheduledWorkflowId { get; set; }
        public Guid WorkflowResultId { get; set; }
        public DateTime DateScheduled { get; set; }
        public bool RunNow { get; set; }
        public string SchedulerService { get; set; }
        public string SerializedWorkflow { get; set; }

        public CredentialsModel Credentials { get; set; }
    }

    /// <summary>
    /// Message to initiate a workflow run.
    /// </summary>
    [JsonObject]
    public class RunWorkflowRequest : SchedulerRequest
    {
        /// <summary>
        /// Gets or sets the date scheduled for initiating a workflow run.
        /// </summary>
        public DateTime DateScheduled { get; set; }

        /// <summary>
        /// Gets or sets a serialized representation of the <see cref="Scheduler.ScheduledWorkflow"/>.
        /// </summary>
        public string SerializedWorkflow { get; set; }

        /// <summary>
        /// A new result id is generated for every request unless overwritten, so each run gets its
        /// own result record.
        /// </summary>
        public System.Guid WorkflowResultId { get; set; } = Guid.NewGuid();

        /// <summary>
        /// Gets or sets a value indicating whether the request originated when a user requests a workflow run.
        /// </summary>
        public bool RunNowRequested { get; set; }

        public Guid RunAsUserId { set; get; }

        /// <summary>
        /// Creates a run message configured to immediately run the provided <see cref="ScheduledWorkflow"/>.
        /// </summary>
        /// <param name="workflow">Workflow to be run.</param>
        /// <param name="dateScheduled">Date that the workflow was scheduled to run.</param>
        /// <returns>A message configured to immediately run the provided <see cref="ScheduledWorkflow"/>.</returns>
        public static RunWorkflowRequest Create(ScheduledWorkflow workflow, DateTime dateScheduled)
        {
            // Throws through the contract helper when workflow is null, before any serialization.
            Contract.RequiresNotNull(workflow, "workflow");

            var serializer = new GenericJsonSerializer<ScheduledWorkflow>();
            string serializedWorkflow = serializer.Serialize(workflow);

            // RunNowRequested is left false here; callers must set it for user-initiated runs.
            return new RunWorkflowRequest()
            {
                WorkflowId = workflow.Id,
                SerializedWorkflow = serializedWorkflow,
                DateScheduled = dateScheduled,
                RunAsUserId = workflow.RunAs,
            };
        }

        /// <inheritdoc/>
        public override string ToString() => $"Workflow Run Request for Scheduled Workflow {WorkflowId}";
    }

    /// <summary>
    /// Represents a message sent between systems.
    /// </summary>
    public abstract class SchedulerRequest
    {
        /// <summary>
        /// Number of times this request has been retried.
        /// </summary>
        public int RetryCount { get; set; }

        public Guid WorkflowId { get; set; }
        /// <summary>
        /// Starts false and is set by the handler once the request completes.
        /// </summary>
        public bool RequestSuccessful { get; set; } = false;
        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// Carries credentials to check a configuration without running a workflow.
    /// </summary>
    public class TestConfigRequest
    {
        public CredentialsModel CredentialsModel { get; set; }
    }

    public class TestConfigResponse
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
    }
}
