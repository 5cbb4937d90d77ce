/*
 * Task result with no data, used for tasks that have nothing to pass on.
 */
namespace QuasaRia.Core.Scheduler.Tasks.TaskResults
{
    public class EmptyTaskResult : TaskResult
    {
    }
}
