/*
 * Static helpers that route failures to a MessagePanelViewModel as error, warning or info
 * messages, logging along some of the paths. Server API results are logged through the IOldLogger
 * resolved from the IoC container. Exceptions are logged through the ILogger that the caller
 * passes in. Error display for exceptions goes through ShowErrorDialog, which sets the panel on
 * the application's UI dispatcher.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Extensions.Logging;
using QuasaRia.Core.ApiClient;
using QuasaRia.Core.Exceptions;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Validation;
using QuasaRia.UI.WPF.ViewModels.Messages;
using QuasaRia.UI.WPF.ViewModels.Passwords;

namespace QuasaRia.UI.WPF.Helpers.MessagePanel
{
    public class MessagePanelWriter
    {
        /// <summary>
        /// Clears the panel first, so a successful result leaves it empty. A failed result is
        /// wrapped in an exception and reported as an error when HasErrors is set, otherwise as a
        /// warning.
        /// </summary>
        public static void SetMessageAndLog<T>(string message, MessagePanelViewModel messagePanelViewModel, QuasaRiaServerApiResult<T> fastCloeServerApiResult)
        {
            messagePanelViewModel.Clear();
            if (fastCloeServerApiResult.ResultOk == false)
            {
                // A blank message is replaced before it is used, so both the exception and the log
                // entry carry this default text.
                if (string.IsNullOrWhiteSpace(message))
                    message = "An unexpected issue occurred while communicating with QuasaRia Server.";

                var log = IocContainer.Instance.Get<IOldLogger>();
                var quasaRiaServerCommunicationException = new QuasaRiaServerCommunicationException<T>(fastCloeServerApiResult, message);
                if (fastCloeServerApiResult.HasErrors)
                {
                    messagePanelViewModel.SetError(new[] { quasaRiaServerCommunicationException }, quasaRiaServerCommunicationException.Message);
                    log.Error<QuasaRiaServerApiResult<T>>(message, quasaRiaServerCommunicationException);
                }
                else
                {
                    messagePanelViewModel.SetWarning(new[] { quasaRiaServerCommunicationException }, quasaRiaServerCommunicationException.Message);
                    log.Warn<QuasaRiaServerApiResult<T>>(message, quasaRiaServerCommunicationException);
                }
            }
        }

        /// <summary>
        /// The severity of a QuasaRiaException found in ex decides how it is shown, and it is logged
        /// only when WriteLogMessage is set. Trace and None throw NotImplementedException. Any
        /// other exception is always logged and shown as an error.
        /// </summary>
        public static void HandleQuasaRiaException(System.Exception ex, MessagePanelViewModel messagePanelViewModel, ILogger<object> logger)
        {
            if (ex.TryGetExceptionOfType(out QuasaRiaException quasaRiaException))
            {
                // When logged, the entry uses the exception's own severity level.
                if (quasaRiaException.WriteLogMessage)
                    logger.Log(quasaRiaException.ExceptionSeverityLevel, quasaRiaException, quasaRiaException.Message);

                switch (quasaRiaException.ExceptionSeverityLevel)
                {
                    case LogLevel.Error:
                    case LogLevel.Critical:
                        // Error and Critical go through the dispatcher. Warning and info messages
                        // are set on the calling thread.
                        ShowErrorDialog(new[] { quasaRiaException }, messagePanelViewModel);
                        break;
                    case LogLevel.Warning:
                        messagePanelViewModel.SetWarning(quasaRiaException.Message);
                        break;
                    case LogLevel.Debug:
                    case LogLevel.Information:
                        messagePanelViewModel.SetInfo(quasaRiaException.Message, true);
                        break;
                    default:
                        throw new System.NotImplementedException(quasaRiaException.ExceptionSeverityLevel.ToString());
                }
            }
            else
            {
                // Any exception without a QuasaRiaException is always logged at error level.
                logger.LogError(ex, ex.Message);
                ShowErrorDialog(new[] { ex }, messagePanelViewModel);
            }
        }

        /// <summary>
        /// Runs the view model's validation and shows its errors in the view model's message
        /// panel. Returns true when there is no error, so the caller may go on.
        /// </summary>
        public static bool CheckForError(ChangePasswordViewModel viewModel)
        {
            // Only Error-level results count, and warnings are ignored. Several errors appear one
            // per line.
            var errors = viewModel.Validate().Where(m => m.Level == ValidationLevel.Error).Select(m => m.Message).ToList();
            if (errors.Any())
            {
                viewModel.MessagePanelViewModel.SetError(string.Join(System.Environment.NewLine, errors));
            }

            // For example, two errors fill the panel with two lines and the method returns false.
            return !errors.Any();
        }

        public static void ShowErrorDialog(IEnumerable<System.Exception> exceptions, MessagePanelViewModel messagePanelViewModel)
        {
            // Dispatcher.Invoke is synchronous, so the caller waits until the panel has been
            // updated.
            Application.Current.Dispatcher.Invoke(() => { messagePanelViewModel.SetError(exceptions); });
        }
    }
}
