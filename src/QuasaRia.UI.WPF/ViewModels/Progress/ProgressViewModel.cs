/*
 * Lets code inside a BackgroundWorker's DoWork handler report progress and honour cancellation.
 * Each progress report first checks for a pending cancel. When there is one, it sets the DoWork
 * arguments' Cancel flag and throws ProgressCancellationException to unwind the work.
 */
using System.ComponentModel;
using System.Security.Principal;
using QuasaRia.Core.Contracts;
using QuasaRia.UI.WPF.Models.Progress;

namespace QuasaRia.UI.WPF.ViewModels.Progress
{
    public class ProgressViewModel
    {
        public ProgressViewModel(BackgroundWorker worker, DoWorkEventArgs arguments)
        {
            Contract.RequiresNotNull(worker, "worker");
            Contract.RequiresNotNull(arguments, "arguments");
            this.Worker = worker;
            this.Arguments = arguments;
        }

        public BackgroundWorker Worker { get; private set; }

        public DoWorkEventArgs Arguments { get; private set; }

        public void DisplayProgressIndeterminate(string message)
        {
            this.ThrowIfCancellationPending();
            this.Worker.ReportProgress(0, message);
        }

        public void DisplayProgressPercentage(int percentProgress, string message)
        {
            this.ThrowIfCancellationPending();
            this.Worker.ReportProgress(percentProgress, message);
        }

        public bool CheckCancellationPending()
        {
            // Once Cancel is set it stays set, so every later check keeps returning true. For a
            // worker without cancellation support, this only reports whatever Arguments.Cancel
            // already holds.
            if (this.Worker.WorkerSupportsCancellation && this.Worker.CancellationPending)
            {
                this.Arguments.Cancel = true;
            }

            return this.Arguments.Cancel;
        }

        private void ThrowIfCancellationPending()
        {
            if (this.CheckCancellationPending())
            {
                throw new ProgressCancellationException();
            }
        }
    }
}
