using QuasaRia.Core.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.Core.Scheduler.Models.Results
{
    /// <summary>
    /// Model for the result from a scheduled Workflow run.
    /// </summary>
    public class WorkflowResultModel
    {
        /// <summary>
        /// Tasks are only added through AddTaskResult, which rejects null.
        /// </summary>
        private readonly List<WorkflowTaskResultModel> taskResults = new List<WorkflowTaskResultModel>();

        /// <summary>
        /// Volatile so a status written on one thread is seen by readers on others without a lock.
        /// </summary>
        private volatile WorkflowStatus status;

        public WorkflowResultModel(Guid workflowResultId, ScheduledWorkflow scheduledWorkflow, string workerService, DateTime scheduledStart, bool runNow)
        {
            Id = workflowResultId;
            // New results start as queued on this worker service; the engine marks them Running.
            Status = WorkflowStatus.QueuedOnWorkerService;
            ScheduledWorkflow = scheduledWorkflow;
            WorkerService = workerService;
            DateScheduled = scheduledStart;
            RunNow = runNow;
        }

        /// <summary>
        /// Leaves Id, Status and other members at their defaults.
        /// </summary>
        public WorkflowResultModel() // For Serialization
        {
        }

        public Guid Id { get; set; }

        public IEnumerable<WorkflowTaskResultModel> TaskRunResults => taskResults;

        public ScheduledWorkflow ScheduledWorkflow { get; set; }

        /// <summary>
        /// Set by the main constructor or during deserialization.
        /// </summary>
        public string WorkerService { get; set; }

        /// <summary>
        /// Gets or sets the time that the underlying <see cref="ScheduledWorkflow"/> was scheduled to start.
        /// </summary>
        public DateTime DateScheduled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the underlying <see cref="ScheduledWorkflow"/> should be run now.
        /// </summary>
        public bool RunNow { get; set; }

        /// <summary>
        /// Gets or sets the time that the <see cref="ScheduledWorkflow"/> Finished executing.
        /// </summary>
        public DateTime DateFinished { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="WorkflowStatus"/> of the <see cref="ScheduledWorkflow"/>.
        /// </summary>
        public WorkflowStatus Status
        {
            get => status;

            set => status = value;
        }

        /// <summary>
        /// Only tasks with non-empty exception details contribute; an empty list means no task
        /// recorded an error.
        /// </summary>
        public IEnumerable<string> Errors => TaskRunResults.Where(x => !string.IsNullOrEmpty(x.ExceptionDetails)).Select(x => x.ExceptionDetails);

        public void AddTaskResult(WorkflowTaskResultModel taskRunResult)
        {
            Contract.RequiresNotNull(taskRunResult, "taskRunResult");
            taskResults.Add(taskRunResult);
        }
    }
}
