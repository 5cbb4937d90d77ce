/*
 * Placeholder task with a fixed description that does nothing when run and returns an empty
 * result.
 */
using QuasaRia.Core.Scheduler.Tasks.TaskResults;

namespace QuasaRia.Core.Scheduler.Tasks
{
    public class WorkflowUnknownTask : WorkflowTask
    {
        public WorkflowUnknownTask()
        {
            Description = "Unknown / Deleted Task";
        }

        public override TaskResult Execute(WorkflowRunArgs runArgs)
        {
            return new EmptyTaskResult();
        }
    }
}
