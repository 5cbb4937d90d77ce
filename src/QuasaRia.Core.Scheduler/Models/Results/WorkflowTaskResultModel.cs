using QuasaRia.Core.Scheduler.Tasks;
using QuasaRia.Core.Scheduler.Tasks.TaskResults;
using System;

namespace QuasaRia.Core.Scheduler.Models.Results
{
    /// <summary>
    /// Model representing a scheduled <see cref="Scheduler.Workflow"/>'s results.
    /// </summary>
    public class WorkflowTaskResultModel
    {
        /// <summary>
        /// Each task result gets a fresh id at construction.
        /// </summary>
        public WorkflowTaskResultModel()
        {
            Id = Guid.NewGuid();
        }

        public Guid Id { get; set; }

        public WorkflowResultModel ScheduledWorkflowResult { get; set; }

        public WorkflowTask Task { get; set; }

        /// <summary>
        /// Gets or sets the date the task started.
        /// </summary>
        public DateTime DateStarted { get; set; }

        /// <summary>
        /// Gets or sets the date the task finished.
        /// </summary>
        public DateTime DateFinished { get; set; }

        /// <summary>
        /// Gets or sets the exception details if an exception was caugh while a task is running.
        /// </summary>
        public string ExceptionDetails { get; set; }

        /// <summary>
        /// Gets or sets the result of a task.
        /// </summary>
        public TaskResult Result { get; set; }

        /// <summary>
        /// Gets a value indicating whether the <see cref="Scheduler.Workflow"/> associated with the current instance ran successfully.
        /// </summary>
        public bool Success
        {
            get
            {
                // A task counts as successful only when it has no error and both start and finish
                // times were set; a task never started or still running is false.
                return string.IsNullOrEmpty(ExceptionDetails) && DateStarted != default && DateFinished != default;
            }
        }
    }
}
