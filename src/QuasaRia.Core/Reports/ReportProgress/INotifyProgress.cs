using System.Threading.Tasks;

namespace QuasaRia.Core.Reports.ReportProgress
{
    /// <summary>
    /// Receives progress of a report run.
    /// </summary>
    public interface INotifyProgress
    {
        /// <summary>
        /// Notifies the listener of the progress of the report run.
        /// </summary>
        /// <param name="progressMessage">Text message to notify the listener of the progress.</param>
        Task UpdateReportProgressAsync(string progressMessage);
    }
}
