/*
 * States of a workflow run, each with a DescriptionAttribute label. Values are implicit, so
 * Running is 0 and a zero-initialized status reads as Running.
 */
using System.ComponentModel;

namespace QuasaRia.Core.Scheduler
{
    public enum WorkflowStatus
    {
        [Description("Running")]
        Running,
        [Description("Success")]
        Success,
        [Description("Error")]
        Error,
        [Description("Cancelled")]
        Cancelled,
        [Description("Error Acknowledged")]
        ErrorAcknowledged,

        /// <summary>
        /// These two take the values 5 and 6, after ErrorAcknowledged at 4.
        /// </summary>
        [Description("Waiting to Send To Worker Service")]
        WaitingToSendToWorkerService,
        [Description("Queued on Worker Service")]
        QueuedOnWorkerService,
    }
}
