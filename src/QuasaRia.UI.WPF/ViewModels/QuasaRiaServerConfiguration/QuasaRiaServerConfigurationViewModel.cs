/*
 * Backs the screen where the user enters the QuasaRia Server address. The Url setter trims the
 * input, clears messages and flags a badly formed absolute URI through UrlValidationError, which
 * the IDataErrorInfo members pass to WPF binding. TestUrl and Validate both point a new API
 * connection at the entered address and request server info. TestUrl reports the outcome to the
 * message panel, while Validate returns messages that Save turns into a warning. Save writes the
 * address to the shared ServerUrl, and to the config file when the address changed since
 * Initialize or no file exists yet; its return value tells the caller whether the window may
 * close.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using QuasaRia.Core.ApiClient;
using QuasaRia.Core.ApiClient.Commands;
using QuasaRia.Core.ApiClient.Models.ServerVersion;
using QuasaRia.Core.Exceptions;
using QuasaRia.Core.QuasaRiaServerApi;
using QuasaRia.Core.Validation;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.ViewModels.Messages;
using QuasaRia.Core;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.RuntimeInfo;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.Core.Web;
using QuasaRia.UI.WPF.Helpers.QuasaRiaServer;

namespace QuasaRia.UI.WPF.ViewModels.QuasaRiaServerConfiguration
{
    public class QuasaRiaServerConfigurationViewModel : 
        QuasaRiaViewModel, IDataErrorInfo
    {
        /// <summary>
        /// Shared instance resolved from the IoC container; only Save writes to it.
        /// </summary>
        private readonly ServerUrl serverUrl = IocContainer.Instance.Get<ServerUrl>();

        private const string LocalHostUrl = "http://localhost:5101";

        private string caption;
        private string url;
        private string urlValidationError;
        /// <summary>
        /// Address passed to Initialize; Save compares against it to decide whether the file must
        /// be rewritten.
        /// </summary>
        private string initialUrl;

        public string Caption
        {
            get { return caption; }
            set
            {
                if (caption != value)
                {
                    caption = value;
                    RaisePropertyChanged(() => Caption);
                }
            }
        }

        

        public string Url
        {
            get { return url; }
            set
            {
                // Trim throws on null, so Url must always be set to a string; Initialize passes
                // its argument straight here.
                string newUrl = value.Trim();

                // The comparison runs after trimming, so adding only leading or trailing spaces
                // changes nothing and clears no messages.
                if (url != newUrl)
                {
                    // We're modifying the URL so hide all messages in the message box
                    MessagePanelViewModel.Clear();
                    // Reset through the field, so no UrlValidationError change is raised here; a
                    // blank or well-formed URL leaves it null.
                    urlValidationError = null;

                    url = newUrl;
                    if (!string.IsNullOrWhiteSpace(url))
                    {
                        // Validate the URL.
                        bool isUrlValid = Uri.IsWellFormedUriString(url, UriKind.Absolute);
                        if (!isUrlValid)
                        {
                            UrlValidationError = "QuasaRia Server address does not have the correct format.";
                        }
                    }
                    RaisePropertyChanged(() => Url);
                    RaisePropertyChanged(() => HasUrl);
                }
            }
        }

        /// <summary>
        /// Serves as TestUrlCommand's can-execute check; the Url setter raises its change.
        /// </summary>
        public bool HasUrl => !string.IsNullOrWhiteSpace(Url);

        public string UrlValidationError
        {
            get { return urlValidationError; }
            private set
            {
                if (urlValidationError != value)
                {
                    urlValidationError = value;
                    RaisePropertyChanged(() => UrlValidationError);
                }
            }
        }

        /// <summary>
        /// Reads the field directly; no change notification is raised for this property itself.
        /// </summary>
        public bool HasValidationError => !string.IsNullOrWhiteSpace(urlValidationError);

        /// <summary>
        /// Created per instance, so messages here are separate from any panel taken from the IoC
        /// container.
        /// </summary>
        public MessagePanelViewModel MessagePanelViewModel { get; } = 
            new MessagePanelViewModel();

        public RelayCommand TestUrlCommand { get; private set; }

        public RelayCommand LocalUrlCommand { get; private set; }

        public bool IsDebug => ConfigurationMode.IsDebug;

        public QuasaRiaServerConfigurationViewModel()
        {
            // Enabled only while an address is entered; it runs TestUrl, which reports to the
            // message panel.
            TestUrlCommand = new RelayCommand(
                $"Test Url",
                new ClaimTypes().Unsecured,
                delegate(object p) { TestUrl(); },
                (p) => { return HasUrl; });

            // Goes through the Url property, so the same trimming, validation and notifications
            // run as for typed input.
            LocalUrlCommand = new RelayCommand(
                $"Reset to Localhost",
                new ClaimTypes().Unsecured,
                delegate (object p) { Url = LocalHostUrl; });
        }

        /// <summary>
        /// initialUrl keeps the untrimmed text. An argument with spaces around it therefore differs
        /// from the trimmed address, and Save writes the file even if the user changed nothing.
        /// </summary>
        public void Initialize(string url)
        {
            Url = url;
            initialUrl = url;
        }

        /// <summary>
        /// Returns false only when validation produced messages, which keeps the window open with a
        /// warning; on success or on any exception it returns true.
        /// </summary>
        public bool Save()
        {
            bool canShutDown = true;

            try
            {
                IEnumerable<ValidationMessage> validationMessages = Validate();

                if (validationMessages.Any())
                {
                    string message = validationMessages
                        .Select(m => m.ToString())
                        .JoinNonNullOrWhitespace(Environment.NewLine);

                    MessagePanelViewModel.SetWarning(message);
                    canShutDown = false;
                }
                else
                {
                    var appRestart = IocContainer.Instance.Get<ServerUrlManager>();
                    
                    // The shared ServerUrl is updated before the file write, so it holds the new
                    // address even if SaveToFile throws.
                    serverUrl.Url = Url.Trim();

                    // The file is written when the address differs from the one given to
                    // Initialize or no config file exists yet; an unchanged address with an
                    // existing file skips the write.
                    if (initialUrl != serverUrl.Url || 
                        !appRestart.ConfigFileExists)
                    {
                        appRestart.SaveToFile(serverUrl);
                    }
                }
            }
            catch (Exception ex)
            {
                MessagePanelViewModel.SetError(new[] { ex },
                    "An error occurred while saving the QuasaRia Server configuration file.  " + 
                    "You can still use QuasaRia but you will be prompted for the server address " + 
                    "the next time QuasaRia starts.");

                // Still true, so a failed file write does not block closing.
                canShutDown = true;
            }

            return canShutDown;
        }

        /// <summary>
        /// Format errors from ServerUrl.Validate end the check; only a well-formed address is tried
        /// against the server, so a bad format makes no network call.
        /// </summary>
        public IEnumerable<ValidationMessage> Validate()
        {
            var messages = new List<ValidationMessage>();

            var url = new ServerUrl() { Url = Url };
            var urlErrors = url.Validate();
            if (urlErrors.Any())
            {
                messages.AddRange(urlErrors);
            }
            else
            {

                // Ensure a valid connection
                // This will check that the URL passed in is valid for communication with QuasaRia Server

                try
                {
                    var connection = new QuasaRiaServerApiConnection();

                    // Use the obsolete method because there is no other way to change out a Web Api client endpoint
#pragma warning disable CS0618 // Type or member is obsolete
                    // In this specific instance it is ok to use the obsolete method because the user is actively setting the uri of the
                    // QuasaRia Server and we cannot (nor does it make sense) use our QuasaRiaServerApiConnection architecture
                    connection.ChangeBaseUri(url);
#pragma warning restore CS0618 // Type or member is obsolete

                    var commands = new QuasaRiaServerCommandApi(connection);
                    // ResultOk false adds the communication exception's message, and ResultOk with
                    // a null result adds a fixed message. A result that is present adds nothing,
                    // even if the server reports it is not ready, since Validate does not call
                    // IsServerOk.
                    var result = commands.ServerInfo();

                    if (!result.ResultOk)
                    {
                        string validationMessage =
                            $"An unexpected error occurred while checking QuasaRia Server's version.";

                        var exception = result.GetCommunicationException(validationMessage);

                        messages.Add(new ValidationMessage()
                        {
                            Level = ValidationLevel.Error,
                            Message = exception.Message
                        });
                    }
                    else
                    {
                        if (result.Result == null)
                        {
                            string message =
                                "An unexpected error occurred while checking QuasaRia Server's version." +
                                "  The API request succeeded but the version result was not retrieved." +
                                "  This could indicate an error in the server address.";
                            messages.Add(new ValidationMessage()
                            {
                                Level = ValidationLevel.Error,
                                Message = message
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The unwrapped exception becomes an error entry in the returned list and is
                    // also posted to the panel by HandleException.
                    ex = FindRootCauseException(ex);
                    messages.Add(new ValidationMessage()
                    {
                        Level = ValidationLevel.Error,
                        Message = ex.Message
                    });

                    HandleException(ex);
                }
            }

            return messages;
        }

        /// <summary>
        /// Unlike Validate, it reports readiness. A null result, a not-ready server, a failed call
        /// with errors, or a failed call with only a status code each give a warning; a ready
        /// server gives an info message that closes automatically.
        /// </summary>
        private void TestUrl()
        {
            try
            {
                // Use a scoped cursor so even if an error occurs we're guranteed to show the arrow and not be stuck forever on the wait cursor
                using (new QuasaRiaWaitCursor())
                {
                    MessagePanelViewModel.Clear();

                    var uri = new ServerUrl() { Url = url };
                    // An invalid address makes no request; the warning lists each message from
                    // ServerUrl.Validate on its own line.
                    if (uri.IsValid)
                    {
                        var connection = new QuasaRiaServerApiConnection();

                        // Use the obsolete method because there is no other way to change out a Web Api client endpoint
#pragma warning disable CS0618 // Type or member is obsolete
                        // In this specific instance it is ok to use the obsolete method because the user is actively setting the uri of the
                        // QuasaRia Server and we cannot (nor does it make sense) use our QuasaRiaServerApiConnection architecture
                        connection.ChangeBaseUri(uri);
#pragma warning restore CS0618 // Type or member is obsolete

                        var commands = new QuasaRiaServerCommandApi(connection);
                        var result = commands.ServerInfo();

                        if (result.ResultOk)
                        {
                            var serverInfo = result.Result;

                            if (serverInfo == null)
                            {
                                MessagePanelViewModel.SetWarning(
                                    "QuasaRia Server did not respond correctly.");
                            }
                            else if (serverInfo.IsServerOk())
                            {
                                MessagePanelViewModel.SetInfo("QuasaRia Server is ready.", closeAutomatically: true);
                            }
                            else
                            {
                                MessagePanelViewModel.SetWarning(serverInfo.GetWarningMessage());
                            }
                        }
                        else if (result.HasErrors)
                        {
                            // The server did not respond correctly
                            MessagePanelViewModel.SetWarning(
                                "The server did not respond correctly: " + result.Errors);
                        }
                        else
                        {
                            // The server did not respond correctly
                            MessagePanelViewModel.SetWarning(
                                "The server did not respond correctly. Status Returned: " + result.HttpStatusCode);
                        }
                    }
                    else
                    {
                        var validationErrors = uri.Validate();
                        MessagePanelViewModel.SetWarning(
                            validationErrors
                                .Select(m => m.Message)
                                .JoinNonNullOrWhitespace(Environment.NewLine));
                    }
                }
            }
            catch (Exception ex)
            {
                ex = FindRootCauseException(ex);
                HandleException(ex);
            }
        }

        /// <summary>
        /// When setAsWarning is true, SetError is called. QuasaRiaServerCommunicationException and
        /// ArgumentException, including their subclasses, set it false and go to SetWarning; every
        /// other type goes to SetError.
        /// </summary>
        private void HandleException(Exception exception)
        {
            bool setAsWarning = true;

            if (exception is QuasaRiaServerCommunicationException)
            {
                setAsWarning = false;
            }
            else if (exception is ArgumentException)
            {
                setAsWarning = false;
            }

            string message = 
                $"There was an error communicating with QuasaRia Server." + 
                Environment.NewLine + 
                exception.Message;

            if (setAsWarning)
            {
                MessagePanelViewModel.SetError(new[] { exception }, message);
            }
            else
            {
                MessagePanelViewModel.SetWarning(new[] { exception }, message);
            }
        }

        /// <summary>
        /// Unwraps at most two levels. An AggregateException holding one HttpRequestException whose
        /// inner is a WebException returns the WebException. With several inner exceptions, the
        /// flattened aggregate's InnerException, its first inner exception, is returned.
        /// </summary>
        private static Exception FindRootCauseException(Exception exception)
        {
            Exception rootCauseException = exception;

            // Find root cause exception from an async method.
            if (exception is AggregateException ae)
            {
                if (ae.InnerExceptions.Count == 1)
                {
                    rootCauseException = ae.InnerExceptions.Single();
                }
                else
                {
                    rootCauseException = ae.Flatten();
                }
            }

            if (rootCauseException.InnerException != null)
            {
                rootCauseException = rootCauseException.InnerException;
            }

            return rootCauseException;
        }

        #region IDataErrorInfo

        /// <summary>
        /// Both the object-level error and the Url column report UrlValidationError; any other
        /// property name gets null, meaning no error.
        /// </summary>
        public string Error => UrlValidationError;

        public string this[string columnName]
        {
            get
            {
                string result = null;
                if (columnName == nameof(Url))
                {
                    result = UrlValidationError;
                }

                return result;
            }
        }

        #endregion

    }
}
