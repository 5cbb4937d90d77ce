/*
 * Turns a batch of exceptions into one user-facing message, a log level and a text block that can
 * be sent by email. SetData replaces the stored exceptions, opening any AggregateException into
 * its inner exceptions, and clears the message. It then runs every handler through SetMessage in a
 * fixed order, and each handler whose exception type is present overwrites MessageText and often
 * Level. Some handlers also empty the Exceptions list, which hides those exceptions from every
 * handler after them and from MessageAndExceptions. If no handler sets text, the message passed by
 * the caller or a generic sentence is used.
 */
using QuasaRia.Core.CommonInterfaces.Application;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Connections;
using QuasaRia.Core.Data.Connections.DatabaseConnections.SQLite;
using QuasaRia.Core.Data.Connections.DatabaseConnections.SqlServer;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex.Errors;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.SapBusinessOneServiceLayer.Errors;
using QuasaRia.Core.Data.Connections.DataSources.Errors;
using QuasaRia.Core.Engine.Calculations;
using QuasaRia.Core.Engine.DataProviders;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration;
using QuasaRia.Core.ERP.Generic.Hierarchies;
using QuasaRia.Core.Exceptions;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Helpers;
using QuasaRia.Core.Helpers.Clipboard;
using QuasaRia.Core.Olap.Elements.Hierarchies.BillOfMaterials;
using QuasaRia.Core.Olap.Reports;
using QuasaRia.Core.Olap.Reports.Columns;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Axes;
using QuasaRia.Core.Repository;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.IO;
using System.Linq;

namespace QuasaRia.Core.Helpers
{
    /// <summary>
    /// Holds the state of one error report: SetData fills it, and MessageAndExceptions or
    /// QuasaRiaSupportMailToLink read it afterwards.
    /// </summary>
    public class EmailErrorHelper
    {
        /// <summary>
        /// Optional; when set, MessageAndExceptions adds the report's name, id, module and cube to
        /// the output.
        /// </summary>
        public OlapReport Report { get; set; }

        /// <summary>
        /// This text applies only until the first SetData or Clear; Clear leaves it null rather
        /// than restoring it.
        /// </summary>
        public string MessageText { get; private set; } = "An error occurred, full details are in the QuasaRia Event Log.";

        /// <summary>
        /// Handlers that do not assign Level keep whatever level the caller passed to SetData.
        /// </summary>
        public LogLevel Level { get; private set; } = LogLevel.Error;

        /// <summary>
        /// Observable, so anything bound to it is notified on each Add and Clear made by SetData
        /// and the handlers.
        /// </summary>
        public ObservableCollection<Exception> Exceptions { get; } =
            new ObservableCollection<Exception>();

        /// <summary>
        /// This is false after a handler has emptied the list, even though MessageText was built
        /// from those exceptions.
        /// </summary>
        public bool HasExceptions => Exceptions.Any();

        /// <summary>
        /// Clear sets Debug and a null message, not the values the properties start with.
        /// </summary>
        public void Clear()
        {
            MessageText = null;
            Level = LogLevel.Debug;
            Exceptions.Clear();
        }

        /// <summary>
        /// Replaces all state from one batch of exceptions; the level argument is the default that
        /// handlers may override.
        /// </summary>
        public void SetData(LogLevel level, string message, IEnumerable<Exception> exceptions)
        {
            Contract.RequiresNotNull(exceptions, nameof(exceptions));

            Level = level;
            // The list is replaced, not appended to, so exceptions from an earlier call never mix
            // into this one.
            Exceptions.Clear();

            foreach (var ex in exceptions)
            {
                // Only one level is opened: an AggregateException nested inside another one is
                // added as a single item.
                if (ex is AggregateException aggregateException)
                {
                    foreach (var innerException in aggregateException.InnerExceptions)
                    {
                        Exceptions.Add(innerException);
                    }
                }
                else
                {
                    Exceptions.Add(ex);
                }
            }

            MessageText = null;
            // Runs every handler in turn; the final MessageText and Level come from whichever
            // matching handlers assign last.
            SetMessage();

            // MessageText is reset before SetMessage, so this check catches every call where no
            // handler set a message.
            if (string.IsNullOrWhiteSpace(MessageText))
            {
                // The caller's message is only a fallback, so a handler's text always takes
                // precedence over it.
                if (string.IsNullOrWhiteSpace(message))
                {
                    MessageText = "An unexpected error has occurred.  Please check the event log for more information.";
                }
                else
                {
                    MessageText = message;
                }
            }
        }

        /// <summary>
        /// Builds the full report text: message, exception details, report information and version,
        /// separated by blank lines.
        /// </summary>
        public string MessageAndExceptions()
        {
            var newLineString = Environment.NewLine;

            string reportNameInformation = null;
            if (Report != null)
            {
                // When Module is null, the label is still written, followed by empty text.
                reportNameInformation = $"Report Name: {Report.Name}{newLineString}Report Id: {Report.Id}{newLineString}Report Module: {Report.Module?.Name}{newLineString}";
                reportNameInformation += $"Cube name: {Report.CubeUniqueName}";
            }

            // Exception.ToString includes the type, message and stack trace, so each exception
            // appears in full, one after another.
            var exceptionsText = Exceptions.Select(e => e.ToString()).JoinNonNullOrWhitespace(newLineString);

            // The report section stays null when no Report is set, and that part is then left out
            // of the join.
            return new[] { MessageText, exceptionsText, reportNameInformation, QuasaRiaVersion() }.JoinNonNullOrWhitespace(newLineString + newLineString);
        }

        /// <summary>
        /// Builds a mailto link whose body is the full MessageAndExceptions text.
        /// </summary>
        public string QuasaRiaSupportMailToLink()
        {
            var mailTo = "ErrorReporting@support.example";
            var text = MessageAndExceptions();

            var encodedSubject = "QuasaRia Error Report";
            // Escaping the body keeps newlines, ampersands and question marks in the report from
            // breaking the query part of the link.
            var encodedText = Uri.EscapeDataString(text);

            // The subject is inserted as written, while only the body is percent-escaped.
            return $"mailto:{mailTo}?subject={encodedSubject}&body={encodedText}";
        }

        private string QuasaRiaVersion()
        {
            var version = ApplicationInfo.Instance.BuildVersion;
            // The leading newline, added to the blank-line separator, places the version after one
            // more empty line than the other parts.
            return $"{Environment.NewLine}QuasaRia Version: {version}.";
        }

        /// <summary>
        /// Order matters: every handler runs and a later match overwrites an earlier one. For
        /// example, with a DataSourceException and an OutOfMemoryException, the data source text is
        /// set first and then replaced by the memory text at Warning. Handlers that clear the list
        /// stop every later handler from matching.
        /// </summary>
        private void SetMessage()
        {
            // Runs first, so any more specific handler below can replace the general data
            // retrieval text.
            SetDataSourceExceptionMessage();
            SetMessage<TooManyColumnsException>();
            SetCatalogValidationMessage();
            SetCatalogNotAccessibleMessage();
            SetCubeNotFoundMessage();
            SetNoAvailableSchemaMessage();
            SetTypedProviderConfigurationErrorMessage();
            SetOutOfMemoryMessage();
            SetSelectionMemberInvalidTypeMessage();
            SetRequiredDimensionsNotAvailableMessage();
            SetRequiredMeasuresNotAvailableMessage();
            SetRequiredCalculationsNotAvailableMessage();
            SetDuplicateConnectionNamesMessage();
            SetQuasaRiaServerCommunicationErrorMessage();
            SetMandatorySelectionIsEmptyMessage();
            SetColumnDefinitionGenerationErrorMessage();
            SetNoDownAxisDimensionsErrorMessage();
            SetNoVisibleColumnsErrorMessage();
            SetClipboardUnavailableMessage();
            SetInvalidPartMessage();
            SetObjectModifiedOutsideQuasaRiaMessage();
            SetBillOfMaterialsHierarchyDuplicatedMessage();
            // Also called from SetQuasaRiaVersionMismatchMessage, so when both exception types are
            // present the repository message replaces the version mismatch message.
            SetRepositoryConfigurationErrorMessage();
            SetQuasaRiaVersionMismatchMessage();
            // Replaces the list with the interceptor's database exceptions, so handlers after this
            // one only see those.
            SetSchemaInterceptorErrorMessage();
            SetFilterDimensionDoesNotExistMessage();
            SetCannotDetermineMeasureMessage();
            SetIoMessage();
            SetFeatureNotSupportedInPritenexMessage();
            SetPritenexApiErrorMessage();
            SetSapB1ServiceLayerLoginFailedMessage();
            SetSapB1ServiceLayerTableNotAccessibleMessage();
            SetSapB1ServiceLayerColumnNotAccessibleMessage();
            SetSapB1ServiceLayerInvalidQueryMessage();
        }

        private void SetSapB1ServiceLayerInvalidQueryMessage()
        {
            // Unlike the other SAP handlers, this one keeps the exceptions, so their details stay
            // in MessageAndExceptions.
            var exception = Exceptions.OfType<SapB1ServiceLayerInvalidQueryException>().FirstOrDefault();
            if (exception != null)
            {
                var messageText = exception.Message;

                MessageText = messageText;

                Level = LogLevel.Warning;

                return;
            }
        }

        private void SetSapB1ServiceLayerColumnNotAccessibleMessage()
        {
            var exception = Exceptions.OfType<SapB1ServiceLayerColumnNotAccessibleException>().FirstOrDefault();
            if (exception != null)
            {
                // Emptying the list removes the technical details from the report text and hides
                // all exceptions from the handlers that follow.
                Exceptions.Clear();

                var messageText = exception.Message + " Please contact your SAP Business One Administrator to enable this column for the SAP Business One Service Layer.";

                MessageText = messageText;

                Level = LogLevel.Warning;

                return;
            }
        }

        private void SetSapB1ServiceLayerTableNotAccessibleMessage()
        {
            var exception = Exceptions.OfType<SapB1ServiceLayerTableNotAccessibleException>().FirstOrDefault();
            if (exception != null)
            {
                Exceptions.Clear();

                var messageText = exception.Message + " Please contact your SAP Business One Administrator to enable this table for the SAP Business One Service Layer.";

                MessageText = messageText;

                Level = LogLevel.Warning;

                return;
            }
        }

        private void SetSapB1ServiceLayerLoginFailedMessage()
        {
            // Matches any DataSourceLoginFailedException, whatever data source raised it.
            var exception = Exceptions.OfType<DataSourceLoginFailedException>().FirstOrDefault();
            if (exception != null)
            {
                Exceptions.Clear();

                var messageText = exception.Message;

                MessageText = messageText;

                Level = LogLevel.Warning;

                return;
            }
        }

        private void SetPritenexApiErrorMessage()
        {
            // The Pritenex checks run in priority order and the first match returns, so a column
            // selection error wins over an API error, and so on down the chain.
            var cannotSelectColumnException = Exceptions.OfType<PritenexCannotSelectColumnException>().FirstOrDefault();
            if (cannotSelectColumnException != null)
            {
                Exceptions.Clear();

                var messageText = cannotSelectColumnException.Message;

                MessageText = messageText;

                Level = LogLevel.Warning;

                return;
            }

            // The API error keeps the exception list and uses Error level, unlike the other
            // Pritenex cases.
            var pritenexApiException = Exceptions.OfType<PritenexApiErrorException>().FirstOrDefault();
            if (pritenexApiException != null)
            {
                var messageText = pritenexApiException.Message;

                MessageText = messageText;

                Level = LogLevel.Error;

                return;
            }

            var credentialsException = Exceptions.OfType<PritenexInvalidCredentialsException>().FirstOrDefault();
            if (credentialsException != null)
            {
                Exceptions.Clear();

                var messageText = credentialsException.Message;

                MessageText = messageText;

                Level = LogLevel.Warning;

                return;
            }

            var mfaExceptionRequired = Exceptions.OfType<PritenexMultiFactorAuthenticationRequiredException>().FirstOrDefault();
            if (mfaExceptionRequired != null)
            {
                Exceptions.Clear();

                var messageText = mfaExceptionRequired.Message;

                MessageText = messageText;

                Level = LogLevel.Warning;

                return;
            }

            var tooLargeException = Exceptions.OfType<PritenexApiTooLargeQueryException>().FirstOrDefault();
            if (tooLargeException != null)
            {
                Exceptions.Clear();

                var messageText = tooLargeException.Message;

                MessageText = messageText;

                // The severity comes from the exception itself rather than being fixed here.
                Level = tooLargeException.ExceptionSeverityLevel;

                return;
            }
        }

        private void SetFeatureNotSupportedInPritenexMessage()
        {
            var exception = Exceptions.OfType<FeatureNotSupportedInPritenexException>().FirstOrDefault();
            if (exception != null)
            {
                Exceptions.Clear();

                // The exception message is prefixed so the user sees the cause is an unsupported
                // feature.
                var messageText = $"This feature is not supported in QuasaRia for Pritenex: {exception.Message}";

                MessageText = messageText;

                Level = LogLevel.Warning;
            }
        }

        private void SetIoMessage()
        {
            // Only the first IOException is examined; any others are ignored here.
            var ioException = Exceptions.OfType<IOException>().FirstOrDefault();
            if (ioException != null)
            {
                var handleErrorMessageHeader = "The process cannot access the file";
                var handleErrorMessageFooter = "because it is being used by another process.";
                // For example, "The process cannot access the file 'report.xlsx' because it is
                // being used by another process." matches both checks. Any other IOException
                // leaves message and level untouched.
                if (ioException.Message.StartsWith(handleErrorMessageHeader, StringComparison.OrdinalIgnoreCase) &&
                    ioException.Message.EndsWith(handleErrorMessageFooter, StringComparison.OrdinalIgnoreCase))
                {
                    Exceptions.Clear();

                    MessageText = ioException.Message;

                    Level = LogLevel.Warning;
                }
            }
        }

        private void SetCannotDetermineMeasureMessage()
        {
            var ex = Exceptions.OfType<CannotDetermineMeasureException>().FirstOrDefault();
            if (ex != null)
            {
                Exceptions.Clear();

                MessageText = ex.Message;

                Level = LogLevel.Warning;
            }
        }

        private void SetFilterDimensionDoesNotExistMessage()
        {
            var ex = Exceptions.OfType<FilterDimensionDoesNotExistException>().FirstOrDefault();
            if (ex != null)
            {
                Exceptions.Clear();

                MessageText = ex.Message;

                Level = LogLevel.Warning;
            }
        }

        private void SetSchemaInterceptorErrorMessage()
        {
            var schemaInterceptorException = Exceptions.OfType<SchemaInterceptorException>().FirstOrDefault();
            if (schemaInterceptorException != null)
            {
                Exceptions.Clear();
                // The interceptor's own exception is dropped and its DatabaseExceptions take its
                // place in the list.
                schemaInterceptorException.DatabaseExceptions.ForEach(Exceptions.Add);
                // This is run again because the first data source pass happened before these
                // database exceptions were in the list.
                SetDataSourceExceptionMessage();
            }
        }

        private void SetQuasaRiaVersionMismatchMessage()
        {
            {
                var ex = Exceptions.OfType<QuasaRiaVersionMismatchException>().FirstOrDefault();
                if (ex != null)
                {
                    MessageText = ex.Message;
                    Level = LogLevel.Warning;
                }
            }

            // Running the repository check after this one lets a RepositoryConfigurationException
            // override the version mismatch text.
            SetRepositoryConfigurationErrorMessage();
        }

        private void SetRepositoryConfigurationErrorMessage()
        {
            {
                var ex = Exceptions.OfType<RepositoryConfigurationException>().FirstOrDefault();
                if (ex != null)
                {
                    MessageText = ex.Message;
                    Level = LogLevel.Warning;
                }
            }
        }

        private void SetBillOfMaterialsHierarchyDuplicatedMessage()
        {
            var ex = Exceptions.OfType<BillOfMaterialsHierarchyDuplicatedException>().FirstOrDefault();
            if (ex != null)
            {
                // Uses fixed text; the exception's own message is not shown.
                MessageText = "The filter criteria and columns in the grid would cause the Bill Of Materials hierarchy to repeat.  Please use more restrictive selections or remove any non-hierarchy columns from the report.";

                Level = LogLevel.Warning;
            }
        }

        private void SetObjectModifiedOutsideQuasaRiaMessage()
        {
            var ex = Exceptions.OfType<ObjectModifiedException>().FirstOrDefault();
            if (ex != null)
            {
                MessageText = ex.Message;
                Level = LogLevel.Warning;
            }
        }

        private void SetInvalidPartMessage()
        {
            var ex = Exceptions.OfType<BillOfMaterialsInvalidPartException>().FirstOrDefault();
            if (ex != null)
            {
                MessageText = ex.Message;
                Level = LogLevel.Warning;
            }
        }

        private void SetClipboardUnavailableMessage()
        {
            var ex = Exceptions.OfType<ClipboardUnavailableException>().FirstOrDefault();
            if (ex != null)
            {
                MessageText = ex.Message;
                Level = LogLevel.Warning;
            }
        }

        private void SetNoDownAxisDimensionsErrorMessage()
        {
            var ex = Exceptions.OfType<NoDownAxisDimensionsException>().FirstOrDefault();
            if (ex != null)
            {
                MessageText = "There are no dimensions selected for the rows.  Please use Field Explorer or the Rows / Columns feature to add a field to the rows.";
                // Information is the mildest level set by any handler, used for report layout
                // problems.
                Level = LogLevel.Information;
            }
        }

        private void SetNoVisibleColumnsErrorMessage()
        {
            var ex = Exceptions.OfType<NoVisibleColumnsException>().FirstOrDefault();
            if (ex != null)
            {
                MessageText = "The report does not have any visible columns. Please use the Rows / Columns dialog to unhide at least one column.";
                Level = LogLevel.Information;
            }
        }

        private void SetColumnDefinitionGenerationErrorMessage()
        {
            var ex = Exceptions.OfType<ColumnDefinitionGenerationException>().FirstOrDefault();
            if (ex != null)
            {
                MessageText = "Could not generate the columns due to invalid filter criteria.";
                Level = LogLevel.Information;
            }
        }

        private void SetMandatorySelectionIsEmptyMessage()
        {
            var ex = Exceptions.OfType<MandatorySelectionIsEmptyException>().FirstOrDefault();
            if (ex != null)
            {
                MessageText = ex.Message;
                // The severity comes from the exception, as in the three required-item handlers
                // below.
                Level = ex.ExceptionSeverityLevel;
            }
        }

        private void SetQuasaRiaServerCommunicationErrorMessage()
        {
            var ex = Exceptions.OfType<QuasaRiaServerCommunicationException>().FirstOrDefault();
            if (ex != null)
            {
                MessageText = $"There was an issue communicating with QuasaRia Server: {ex.Message}";
                Level = LogLevel.Warning;
            }
        }

        private void SetDuplicateConnectionNamesMessage()
        {
            var ex = Exceptions.OfType<DuplicateConnectionNamesException>().FirstOrDefault();
            if (ex != null)
            {
                MessageText = ex.Message;
                Level = LogLevel.Warning;
            }
        }

        private void SetRequiredDimensionsNotAvailableMessage()
        {
            var ex = Exceptions.OfType<RequiredDimensionsNotAvailableException>().FirstOrDefault();
            if (ex != null)
            {
                MessageText = ex.Message;
                Level = ex.ExceptionSeverityLevel;
            }
        }

        private void SetRequiredMeasuresNotAvailableMessage()
        {
            var ex = Exceptions.OfType<RequiredMeasuresNotAvailableException>().FirstOrDefault();
            if (ex != null)
            {
                MessageText = ex.Message;
                Level = ex.ExceptionSeverityLevel;
            }
        }

        private void SetRequiredCalculationsNotAvailableMessage()
        {
            var ex = Exceptions.OfType<RequiredCalculationsNotAvailableException>().FirstOrDefault();
            if (ex != null)
            {
                MessageText = ex.Message;
                Level = ex.ExceptionSeverityLevel;
            }
        }

        private void SetSelectionMemberInvalidTypeMessage()
        {
            // Every matching exception contributes its message, one per line.
            var ex = Exceptions.OfType<SelectionMemberInvalidTypeException>();
            if (ex.Any())
            {
                MessageText = ex.Select(e => e.Message).JoinNonNullOrWhitespace(Environment.NewLine);
                Level = LogLevel.Warning;
            }
        }

        private void SetNoAvailableSchemaMessage()
        {
            if (Exceptions.OfType<NoAvailableSchemaException>().Any())
            {
                MessageText = "This report was made for a ERP version which is not available at this time.  It could be that the report was imported by mistake or that you don't have access to the ERP database that this report was made for.";
                Level = LogLevel.Warning;
            }
        }

        private void SetCubeNotFoundMessage()
        {
            // Unlike most handlers, this one leaves Level as it was; every missing cube adds a
            // line with its name.
            var ex = Exceptions.OfType<CubeNotFoundException>();
            if (ex.Any())
            {
                var errors = new List<string>();
                ex.ForEach(e => { errors.Add($"{e.Message} Cube name: {e.CubeName}"); });
                MessageText = errors.JoinNonNullOrWhitespace(Environment.NewLine);
            }
        }

        private void SetCatalogNotAccessibleMessage()
        {
            // As with cubes, each inaccessible catalog adds a line with its file path, and Level
            // is unchanged.
            var ex = Exceptions.OfType<Catalog.Exceptions.CatalogNotAccessibleException>();
            if (ex.Any())
            {
                var errors = new List<string>();
                ex.ForEach(e => { errors.Add($"{e.Message} Catalog File: {e.CatalogFilePath}"); });
                MessageText = errors.JoinNonNullOrWhitespace(Environment.NewLine);
            }
        }

        /// <summary>
        /// A generic handler that joins the messages of every exception of type T; it is used for
        /// TooManyColumnsException.
        /// </summary>
        private void SetMessage<T>() where T : Exception
        {
            var ex = Exceptions.OfType<T>();
            if (ex.Any())
            {
                var errors = new List<string>();
                ex.ForEach(e => errors.Add(e.Message));
                MessageText = errors.JoinNonNullOrWhitespace(Environment.NewLine);
            }
        }

        private void SetDataSourceExceptionMessage()
        {
            // OfType returns a lazy query, so each use below filters the current list again.
            var dataExceptions = Exceptions.OfType<DataSourceException>();
            // Names are quoted before Distinct, so two failures from 'Sales' and one from 'Stock'
            // give "Data Sources: 'Sales', 'Stock'".
            var dataSources = dataExceptions.Select(d => $"'{d.DataSourceName}'").Distinct().JoinNonNullOrWhitespace(", ");
            var dataSourcesMessage = $"Data Sources: {dataSources}";
            // A single DataSourceException whose inner message mentions an undeclared scalar
            // variable switches the whole branch to the SQL variables text.
            var any = dataExceptions.Any(e => e.InnerException?.Message.Contains("Must declare the scalar variable") == true);
            if (any)
            {
                var exceptionMessages = new List<string>();
                foreach (var ex in dataExceptions)
                {
                    // Every DataSourceException is visited; a null inner exception or an empty
                    // result is skipped. Double quotes, @ signs and full stops are removed from
                    // the StringAfter result before it is listed.
                    var message = ex.InnerException?.Message.StringAfter("\"").Replace("\"", string.Empty).Replace("@", string.Empty).Replace(".", string.Empty);
                    if (!string.IsNullOrWhiteSpace(message))
                    {
                        exceptionMessages.Add(message);
                    }
                }

                MessageText =
                    $"The following SQL Variables have not been defined:{Environment.NewLine}{exceptionMessages.JoinNonNullOrWhitespace(", ")}{Environment.NewLine}Please create these SQL Variables via the Variables screen on the Advanced tab.{Environment.NewLine}{dataSourcesMessage}";
                Level = LogLevel.Warning;
            }
            else if (dataExceptions.Any())
            {
                var errors = new List<string>();
                // Distinct drops identical texts, for example the same failure reported by several
                // data sources.
                dataExceptions.ForEach(e => { errors.Add(e.ErrorText(Environment.NewLine)); });
                var distinctErrors = errors.Distinct().JoinNonNullOrWhitespace(Environment.NewLine);
                MessageText = $"Data was not able to be retrieved due to an error:{Environment.NewLine}{distinctErrors}{Environment.NewLine}{dataSourcesMessage}.";
            }
            else
            {
                // Reached only when there is no DataSourceException; the three checks run in order
                // and each match overwrites, so any DbException message wins last.
                var ex1 = Exceptions.OfType<SqlServerDatabaseConnectionException>().FirstOrDefault();
                if (ex1 != null)
                {
                    MessageText =
                        $"QuasaRia is unable to connect to the database at the moment due to a network or database issue.{Environment.NewLine}Server: '{ex1.DataSource}'{Environment.NewLine}Database name: '{ex1.DatabaseName}'";
                }

                var ex2 = Exceptions.OfType<SQLiteDatabaseConnectionException>().FirstOrDefault();
                if (ex2 != null)
                {
                    MessageText =
                        $"QuasaRia is unable to connect to the database at the moment due to a network or database issue.{Environment.NewLine}Filename: '{ex2.Filename}'";
                }

                var exs = Exceptions.OfType<DbException>();
                if (exs.Any())
                {
                    // The messages of all DbExceptions are separated by blank lines.
                    MessageText = exs.Select(ex => ex.Message).JoinNonNullOrWhitespace($"{Environment.NewLine}{Environment.NewLine}");
                }
            }
        }

        private void SetCatalogValidationMessage()
        {
            // Fixed generic text; details remain in the exception list for the report body.
            if (Exceptions.OfType<Catalog.CatalogValidationException>().Any())
            {
                MessageText = "One or more catalogs has a validation failure.";
            }
        }

        private void SetTypedProviderConfigurationErrorMessage()
        {
            var ex = Exceptions.OfType<Catalog.NonSerializedObjects.TypedProviders.TypedProviderConfigurationErrorException>();
            if (ex.Any())
            {
                // Each error shows its message, connection and typed provider name, separated by
                // blank lines.
                MessageText = ex.Select(e =>
                     $"{e.Message}{Environment.NewLine}Connection: {e.ConnectionName}{Environment.NewLine}Typed Provider name: {e.TypedProviderName}").JoinNonNullOrWhitespace($"{Environment.NewLine}{Environment.NewLine}");
            }
        }

        private void SetOutOfMemoryMessage()
        {
            // Runs last, so when memory ran out this text replaces any message set earlier.
            if (Exceptions.OfType<OutOfMemoryException>().Any())
            {
                Level = LogLevel.Warning;
                MessageText = "Your PC is running low on memory. To free up memory, close any unnecessary QuasaRia reports or reduce the number of running applications on your PC.";
            }
        }
    }
}
