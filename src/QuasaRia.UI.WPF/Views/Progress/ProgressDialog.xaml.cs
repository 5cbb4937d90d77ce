/*
 * Runs an operation on a BackgroundWorker while a modal progress window blocks the caller until
 * the work finishes. DoWork wires up and starts the worker, then calls ShowDialog. The completion
 * handler stores the result and closes the window through the dispatcher. While the operation
 * runs, the worker's ProgressViewModel is held in context, so the DisplayProgress methods are
 * meant to be called only during that span. The busy flag stops the window from closing before the
 * worker completes.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using QuasaRia.Core.Contracts;
using QuasaRia.UI.WPF.Models.Progress;
using QuasaRia.UI.WPF.ViewModels.Progress;

namespace QuasaRia.UI.WPF.Views.Progress
{
    /// <summary>
    /// Interaction logic for ProgressDialog.xaml
    /// </summary>
    public partial class ProgressDialog : Window
    {
        /// <summary>
        /// True from the start of DoWork until the completion callback runs on the UI thread;
        /// OnClosing refuses to close while it is set.
        /// </summary>
        private volatile bool _isBusy;

        private BackgroundWorker _worker;
        
        private ProgressViewModel context { get; set; }

        public string Label
        {
            get => TextLabel.Text;
            set => TextLabel.Text = value;
        }

        public ProgressDialog(Window owner, ProgressSettingsModel settings)
        {
            InitializeComponent();

            if (settings == null) { settings = new ProgressSettingsModel(); }
            Owner = owner;
            CancelButton.Visibility = settings.ShowCancelButton ? Visibility.Visible : Visibility.Collapsed;
            ProgressBar.IsIndeterminate = settings.ShowProgressBarIndeterminate;
        }

        #region Mostly just passthrough to actual background worker and its contained ProgressViewModel

        public ProgressResultModel<T> DoWork<T>(Func<T> operation)
        {
            Contract.RequiresNotNull(operation, nameof(operation));
            
            ProgressResultModel<T> result = null;
            _isBusy = true;
            _worker = new BackgroundWorker();
            _worker.WorkerReportsProgress = true;
            _worker.WorkerSupportsCancellation = true;

            _worker.DoWork += (s, e) =>
            {
                try
                {
                    context = new ProgressViewModel(s as BackgroundWorker, e);
                    e.Result = operation();
                    context.CheckCancellationPending();
                }
                catch (ProgressCancellationException)
                {
                    // Nothing to do
                }
                catch (Exception)
                {
                    // A failure after cancellation was requested is swallowed; only failures of an
                    // uncancelled run are rethrown, and BackgroundWorker passes those to the
                    // completed event as its error.
                    if (!context.CheckCancellationPending())
                    {
                        throw;
                    }
                }
                finally
                {
                    // Cleared whether the run succeeds, fails or is cancelled, which ends the span
                    // in which progress can be reported.
                    context = null;
                }
            };

            _worker.RunWorkerCompleted += (s, e) =>
            {
                result = new ProgressResultModel<T>(e);
                // The close is posted rather than done inline, and the busy flag is cleared first
                // so OnClosing lets it through; Close then ends ShowDialog so DoWork can return.
                Dispatcher.BeginInvoke(DispatcherPriority.Send, new SendOrPostCallback(_ =>
                {
                    _isBusy = false; 
                    Close();
                }), null);
            };

            _worker.ProgressChanged += (s, e) =>
            {
                // Updates that arrive after a cancel are dropped, so they do not overwrite the
                // "Cancelling..." label.
                if (!_worker.CancellationPending)
                {
                    Label = (e.UserState as string) ?? string.Empty;
                    ProgressBar.Value = e.ProgressPercentage;
                }
            };

            _worker.RunWorkerAsync();
            // ShowDialog blocks here and pumps messages until the completion handler closes the
            // window, so result is already set when DoWork returns.
            ShowDialog();

            return result;
        }

        public ProgressResultModel<object> DoWork(Action operation)
        {
            // Wraps the action as a function that returns null, so both overloads share one path.
            return DoWork<object>(() => { operation(); return null; });
        }

        public void DisplayProgressIndeterminate(string message)
        {
            context.DisplayProgressIndeterminate(message);
        }

        public void DisplayProgressPercentage(int percentProgress, string message)
        {
            context.DisplayProgressPercentage(percentProgress, message);
        }

        #endregion

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            if (_worker != null && _worker.WorkerSupportsCancellation)
            {
                Label = "Cancelling...";
                CancelButton.IsEnabled = false;
                _worker.CancelAsync();
            }
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            // While the worker is busy, every close attempt is refused.
            e.Cancel = _isBusy;
        }
    }
}
