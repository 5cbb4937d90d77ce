/*
 * Shows a dismissible message banner for errors, warnings and information, keeping the message,
 * its level and any exceptions in one EmailErrorHelper that every displayed property reads from.
 * Each Set method funnels into Show, which stops the auto-close timer, clears the previous
 * message, stores the new data and raises change notifications before making the panel visible.
 * Only SetInfo starts the ten-second timer, whose Elapsed handler calls Clear. The copy and email
 * commands read the helper's current content, and any failure goes to ExecuteSafely, which logs it
 * and shows a message box instead of letting it escape the command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Helpers;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.Helpers.Clipboard;
using QuasaRia.UI.WPF.Helpers.Commands;
using Microsoft.Extensions.Logging;

namespace QuasaRia.UI.WPF.ViewModels.Messages
{
    public class MessagePanelViewModel : QuasaRiaViewModel
    {
        #region Properties

        public bool HasExceptions => emailErrorHelper.HasExceptions;

        /// <summary>
        /// Mirrors HasExceptions. Show raises a change for this name after storing new data, so
        /// copying is enabled only while the current message carries exceptions.
        /// </summary>
        public bool CanCopy
        {
            get
            {
                return HasExceptions;
            }
        }

        /// <summary>
        /// Single source for the level, text, exceptions and report behind every displayed
        /// property. Clear and SetData replace its content, not the instance.
        /// </summary>
        private EmailErrorHelper emailErrorHelper = new EmailErrorHelper();
        private bool isVisible;

        /// <summary>
        /// When false, SetInfo does not start the auto-close timer, so an information message stays
        /// until it is closed by command or replaced.
        /// </summary>
        private bool canClose = true;
        public bool CanClose
        {
            get
            {
                return this.canClose;
            }

            set
            {
                if (this.canClose != value)
                {
                    this.canClose = value;
                    this.RaisePropertyChanged(() => this.CanClose);
                }
            }
        }


        public Brush ForegroundColor => Brushes.White;

        /// <summary>
        /// Chooses the brush from the helper's level. Warning gets its own colour, Information and
        /// Debug share another, and Error and every other level keep the first. A new brush is
        /// converted from the string on each read.
        /// </summary>
        public Brush BackgroundColor
        {
            get
            {
                string color = "#D64951";

                if (emailErrorHelper.Level == LogLevel.Warning)
                    color = "#b38600";
                else if(emailErrorHelper.Level == LogLevel.Information || emailErrorHelper.Level == LogLevel.Debug)
                {
                    color = "#004d99";
                }

                var converter = new BrushConverter();
                return (SolidColorBrush)converter.ConvertFrom(color);
            }
        }

        /// <summary>
        /// Information gives "i" and Debug gives "d". Every other level, Warning and Error
        /// included, keeps "!".
        /// </summary>
        public string IconText
        {
            get
            {
                string iconText = "!";

                if (Level == LogLevel.Information)
                    iconText = "i";

                if (Level == LogLevel.Debug)
                    iconText = "d";

                return iconText;
            }
        }

        public string MessageText => emailErrorHelper.MessageText;

        /// <summary>
        /// Drives auto-closing of information messages. Show stops it first, and only SetInfo
        /// starts it.
        /// </summary>
        private System.Timers.Timer closeTimer = new System.Timers.Timer();
        public LogLevel Level => emailErrorHelper.Level;

        /// <summary>
        /// Raises only on a real change, so when an open panel is replaced, the false-then-true
        /// pair in Show raises two notifications.
        /// </summary>
        public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                if (IsVisible != value)
                {
                    isVisible = value;
                    this.RaisePropertyChanged(() => IsVisible);
                }
            }
        }

        public OlapReport Report
        {
            get => emailErrorHelper.Report;
            set => emailErrorHelper.Report = value;
        }
        #endregion

        #region Commands

        public RelayCommand CopyToClipboardCommand { get; private set; }
        public RelayCommand CloseMessagePanelViewCommand { get; private set; }
        public RelayCommand SendToQuasaRiaSupportCommand { get; set; }

        #endregion

        #region Constructors

        public MessagePanelViewModel()
        {
            var entireReport = new ClaimTypes().Unsecured;
            this.CopyToClipboardCommand = new RelayCommand(toolTip: "Copy to Clipboard", claimType: entireReport, execute: p => CopyToClipboard());
            this.CloseMessagePanelViewCommand = new RelayCommand(toolTip: "Close", claimType: entireReport, execute: p => Clear());
            this.SendToQuasaRiaSupportCommand = new RelayCommand(toolTip: "Email to Support", claimType: entireReport, execute: p => EmailToSupport());

            // Ten seconds, given as 10000 milliseconds because System.Timers.Timer expects
            // milliseconds.
            closeTimer.Interval = TimeSpan.FromSeconds(10).TotalMilliseconds;
            // System.Timers.Timer repeats by default, so the handler stops it after the first
            // Clear. Without the Stop, the panel would be cleared again every ten seconds.
            closeTimer.Elapsed +=  new ElapsedEventHandler((s,a) => 
            {
                Clear();
                closeTimer.Stop();
            });
        }
        #endregion

        #region Public methods

        public void SetError(Exception exception, string message = null)
        {
            Show(LogLevel.Error, new []{exception}, message);
        }

        public void SetError(IEnumerable<Exception> exceptions, string message = null)
        {
            Show(LogLevel.Error, exceptions, message);
        }
        /// <summary>
        /// An empty exception list is passed so that the helper still receives a non-null sequence
        /// alongside the required text.
        /// </summary>
        public void SetError(string message)
        {
            Contract.RequiresNotNullOrEmpty(message, "message");
            SetError(Enumerable.Empty<Exception>(), message);
        }

        public void SetWarning(IEnumerable<Exception> exceptions, string message = null)
        {
            Show(LogLevel.Warning, exceptions, message);
        }

        public void SetWarning(string message)
        {
            Contract.RequiresNotNullOrEmpty(message, "message");
            SetWarning(Enumerable.Empty<Exception>(), message);
        }
        

        /// <summary>
        /// closeAutomatically defaults to true. Passing false, or CanClose being false, leaves the
        /// message up until Clear runs or another message replaces it.
        /// </summary>
        public void SetInfo(string message, bool closeAutomatically = true)
        {
            Show(LogLevel.Information, Enumerable.Empty<Exception>(), message);
            // Show stops any running timer, so each message gets its full ten seconds.
            if (closeAutomatically && canClose)
            {
                closeTimer.Start();
            }
        }

        /// <summary>
        /// Hides the panel and empties the helper, then re-raises the display properties so that
        /// bound text, icon and colours show the emptied state. Called by the close command, the
        /// timer and Show.
        /// </summary>
        public void Clear()
        {
            this.IsVisible = false;
            emailErrorHelper.Clear();
            RaisePropertiesChanged();
        }

        
        #endregion

        #region Private methods

        /// <summary>
        /// Raises only the properties derived from the helper. CanCopy is raised separately by
        /// Show.
        /// </summary>
        private void RaisePropertiesChanged()
        {
            this.RaisePropertyChanged(() => Level);
            this.RaisePropertyChanged(() => ForegroundColor);
            this.RaisePropertyChanged(() => BackgroundColor);
            this.RaisePropertyChanged(() => IconText);
            this.RaisePropertyChanged(() => MessageText);
        }

        /// <summary>
        /// The wait cursor covers the whole swap. The timer is stopped before Clear so a countdown
        /// left from an earlier info message cannot close this one, and IsVisible is set last so
        /// the panel appears only after its text, icon and colours have been raised.
        /// </summary>
        private void Show(LogLevel level, IEnumerable<Exception> exceptions, string message = null)
        {
            using (new QuasaRiaWaitCursor())
            {
                closeTimer.Stop();
                Clear();

                // The fallback text is assigned before SetData runs, so it reaches the displayed
                // message.
                if (String.IsNullOrWhiteSpace(message))
                {
                    message = "An unexpected error has occurred.  Please send this to QuasaRia Support by clicking the envelope icon to the right.";
                }

                // A null exceptions argument is replaced by an empty sequence, so SetData always
                // gets a sequence.
                emailErrorHelper.SetData(level, message, exceptions ?? Enumerable.Empty<Exception>());

                this.RaisePropertyChanged(() => CanCopy);

                RaisePropertiesChanged();
                this.IsVisible = true;
            }
        }

        /// <summary>
        /// Passes the helper's support link to Process.Start. Any failure is reported through
        /// ExecuteSafely with the email preamble.
        /// </summary>
        private void EmailToSupport()
        {
            ExecuteSafely(() =>
            {  
                System.Diagnostics.Process.Start(emailErrorHelper.QuasaRiaSupportMailToLink());
            }, "An error occurred while composing the email for the error message: ");
        }

        private void CopyToClipboard()
        {
            ExecuteSafely(() =>
            {
                ClipboardHelper.CopyToClipboard(emailErrorHelper.MessageAndExceptions());
            }, "An error occurred while copying the error message to the clipboard: ");
        }

        /// <summary>
        /// Catches any exception from the action and logs it, with the exception, through the
        /// container's logger. It then shows the preamble plus the exception message in a modal
        /// error box. Nothing is rethrown.
        /// </summary>
        private void ExecuteSafely(Action action, string preamble)
        {
            try
            {
                action.Invoke();
            }
            catch (Exception ex)
            {
                string text = preamble + ex.Message;
                var logger = IocContainer.Instance.Get<ILogger<MessagePanelViewModel>>();
                logger.LogError(ex, text);

                IocContainer.Instance.Get<UIFactory>()
                    .ShowMessageBox(text, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion
    }
}
