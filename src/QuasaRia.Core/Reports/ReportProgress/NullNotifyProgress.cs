using System.Threading.Tasks;

namespace QuasaRia.Core.Reports.ReportProgress
{
    /// <summary>
    /// Notify progress object that does nothing.
    /// </summary>
    public class NullNotifyProgress : INotifyProgress
    {
        /// <summary>
        /// Does nothing with the progress of the report run.
        /// </summary>
        /// <param name="progressMessage">Text message to notify the listener of the progress.</param>
        public Task UpdateReportProgressAsync(string progressMessage)
        {
            return Task.CompletedTask;
        }
    }
}
