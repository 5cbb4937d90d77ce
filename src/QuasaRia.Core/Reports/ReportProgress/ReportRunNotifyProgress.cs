using System;
using System.Threading.Tasks;
using QuasaRia.Core.Contracts;

namespace QuasaRia.Core.Reports.ReportProgress
{
    /// <summary>
    /// A <see cref="INotifyProgress"/> that updates a callback.
    /// </summary>
    public class ReportRunNotifyProgress : INotifyProgress
    {
        private readonly Action<string> progressCallback;

        /// <summary>
        /// Creates a new <see cref="ReportRunNotifyProgress"/>.
        /// </summary>
        /// <param name="progressCallback">Callback with the progress string.</param>
        public ReportRunNotifyProgress(Action<string> progressCallback)
        {
            Contract.RequiresNotNull(progressCallback, nameof(progressCallback));
            this.progressCallback = progressCallback;
        }

        /// <summary>
        /// Notify the callback of progress about the report run.
        /// </summary>
        /// <param name="progressMessage">Text message to notify the listener of the progress.</param>
        public async Task UpdateReportProgressAsync(string progressMessage)
        {
            this.progressCallback(progressMessage);
            // The short delay yields after each callback, letting a UI listener show the message
            // before work resumes.
            await Task.Delay(10);
        }
    }
}
