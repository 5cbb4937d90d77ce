/*
 * Stores and reads log entries in a database through the owning DatabaseRepository, which supplies
 * the connection, the command factory, the SQL scripts for its provider and the parameter helpers.
 * Each public operation loads a named script, binds parameters to a new command, opens the
 * repository's connection and runs the script. Append writes one row per entry, copying selected
 * keys of the entry's Properties into their own columns and storing the whole dictionary as JSON.
 * Query and GetAll read rows back into LogEntryModel instances and parse that JSON again, while
 * ClearLog deletes either every entry or only older ones.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Repository.Providers;
using QuasaRia.Core.Repository.Scripts;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;

namespace QuasaRia.Core.Repository.Database.Providers
{
    public class DatabaseRepositoryLogProvider : IRepositoryLogProvider
    {
        /// <summary>
        /// Set once in the constructor after a not-null check, and used by every method for
        /// scripts, connections and commands.
        /// </summary>
        protected DatabaseRepository repository;

        #region Constructors

        public DatabaseRepositoryLogProvider(DatabaseRepository repository)
        {
            Contract.RequiresNotNull(repository, nameof(repository));
            this.repository = repository;
        }

        #endregion

        #region Public Methods - IRepositoryLogProvider Implementation

        public async Task Append(IEnumerable<LogEntryModel> logEntries)
        {
            // This check runs before the empty-input check, so even an empty batch fails on a
            // repository below version 20.
            Contract.Requires(repository.RepositoryVersion >= 20, "Append requires a Repository Version >= 20.");

            // A null or empty batch returns before any script is loaded or connection opened.
            if (logEntries.IsNullOrEmpty())
            {
                return;
            }

            // Loaded once per call and reused as the text of each entry's command.
            var appendScript = new ScriptProvider().RepositoryScript(repository.DatabaseProviderName, "Logging.AppendLogEntry.sql");

            using (var connection = repository.GetConnection())
            {
                connection.Open();

                // Entries are inserted one command at a time, each awaited in order on the single
                // open connection.
                foreach (var logEntry in logEntries)
                {
                    var command = repository.DbProviderFactory.CreateCommand();
                    // Read once because it fills the Application column and is also the fallback
                    // Logger below.
                    var application = GetProperty(logEntry, "AppName");
                    CommandParameters.LogEntries.AddApplicationParameter(command, application);
                    CommandParameters.LogEntries.AddBuildNumberParameter(command, GetProperty(logEntry, "AppVersion"));
                    CommandParameters.LogEntries.AddExceptionParameter(command, logEntry.Exception);
                    CommandParameters.LogEntries.AddLogDateParameter(command, logEntry.Date);
                    // For example, a null Logger with AppName "Svc" stores "Svc"; with no AppName
                    // key either, GetProperty's default of an empty string is stored.
                    CommandParameters.LogEntries.AddLoggerParameter(command, logEntry.Logger ?? application);
                    CommandParameters.LogEntries.AddLogLevelParameter(command, logEntry.LogLevel);
                    CommandParameters.LogEntries.AddMachineNameParameter(command, GetProperty(logEntry, "MachineName"));
                    CommandParameters.LogEntries.AddMessageParameter(command, logEntry.Message ?? "No log message provided.");
                    CommandParameters.LogEntries.AddReportIdParameter(command, GetProperty(logEntry, "ReportId"));
                    CommandParameters.LogEntries.AddUsernameParameter(command, GetProperty(logEntry, "Username"));
                    // Entries without properties store an empty string here instead of JSON.
                    CommandParameters.LogEntries.AddPropertiesParameter(command, GetPropertiesJson(logEntry));
                    command.Connection = connection;
                    command.CommandText = appendScript;

                    await command.ExecuteNonQueryAsync();
                }

                connection.Close();
            }
        }

        /// <summary>
        /// Unlike GetAll, no argument checks run here; how the dates, level and message filter rows
        /// depends on the QueryLog script.
        /// </summary>
        public IReadOnlyCollection<LogEntryModel> Query(DateTime startDate, DateTime endDate, LogLevel logLevel, string message)
        {
            var script = new ScriptProvider().RepositoryScript(repository.DatabaseProviderName, "Logging.QueryLog.sql");
            var logEntries = new List<LogEntryModel>();

            using (var connection = repository.GetConnection())
            {
                try
                {
                    var command = repository.DbProviderFactory.CreateCommand();
                    CommandParameters.LogEntries.AddLogStartDateParameter(command, startDate);
                    CommandParameters.LogEntries.AddLogEndDateParameter(command, endDate);
                    CommandParameters.LogEntries.AddLogLevelParameter(command, logLevel);
                    CommandParameters.LogEntries.AddMessageParameter(command, message);
                    command.Connection = connection;
                    command.CommandText = script;

                    // The connection is opened only after the command is fully built, inside the
                    // try so open failures reach the handler too.
                    connection.Open();

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            logEntries.Add(ExtractLogEntry(reader));
                        }
                    }

                    connection.Close();
                }
                catch (Exception exception)
                {
                    // Gives the connection helper a chance to throw its own database exception; if
                    // it returns, the bare throw rethrows the original exception with its stack
                    // intact.
                    DatabaseConnection.ThrowDatabaseExceptionIfPossible(exception);
                    throw;
                }
            }

            return logEntries;
        }

        /// <summary>
        /// Requires startDate strictly before endDate and numRecords of at least 1; how the limit
        /// is applied lies in the GetAllLogs script.
        /// </summary>
        public IReadOnlyCollection<LogEntryModel> GetAll(DateTime startDate, DateTime endDate, int numRecords)
        {
            Contract.Requires(startDate < endDate, "endDate should be after startDate.");
            Contract.Requires(numRecords > 0, "numRecords should be greater than 0.");

            var logEntries = new List<LogEntryModel>();
            var script = new ScriptProvider().RepositoryScript(repository.DatabaseProviderName, "Logging.GetAllLogs.sql");

            using (var connection = repository.GetConnection())
            {
                try
                {
                    var command = repository.DbProviderFactory.CreateCommand();
                    CommandParameters.LogEntries.AddLogStartDateParameter(command, startDate);
                    CommandParameters.LogEntries.AddLogEndDateParameter(command, endDate);
                    // The record limit is bound as an integer named "NumRecords" through the
                    // scheduler parameter helper.
                    CommandParameters.Scheduler.AddNumberParameter(command, "NumRecords", numRecords);
                    command.Connection = connection;
                    command.CommandText = script;

                    connection.Open();

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            logEntries.Add(ExtractLogEntry(reader));
                        }
                    }

                    connection.Close();
                }
                catch (Exception exception)
                {
                    DatabaseConnection.ThrowDatabaseExceptionIfPossible(exception);
                    throw;
                }
            }

            return logEntries;
        }

        /// <summary>
        /// A saveDays above zero selects the script that keeps recent entries; zero or a negative
        /// value selects the script that clears the whole log.
        /// </summary>
        public void ClearLog(int saveDays)
        {
            string script;

            if (saveDays > 0)
            {
                script = new ScriptProvider().RepositoryScript(repository.DatabaseProviderName, "Logging.ClearLogOlderThan.sql");
            }
            else
            {
                script = new ScriptProvider().RepositoryScript(repository.DatabaseProviderName, "Logging.ClearLog.sql");
            }

            using (var connection = repository.GetConnection())
            {
                try
                {
                    var command = repository.DbProviderFactory.CreateCommand();
                    command.Connection = connection;
                    command.CommandText = script;

                    if (saveDays > 0)
                    {
                        // The days parameter is bound only for the ClearLogOlderThan script, since
                        // ClearLog takes none; for saveDays 30 the bound value is -30.
                        var parameter = command.CreateParameter();
                        parameter.ParameterName = "days";
                        parameter.DbType = DbType.Int32;
                        parameter.Value = -saveDays; // Take away negative integer so SQL Addition works
                        command.Parameters.Add(parameter);
                    }

                    connection.Open();
                    command.ExecuteNonQuery();
                    connection.Close();
                }
                catch (Exception exception)
                {
                    DatabaseConnection.ThrowDatabaseExceptionIfPossible(exception);
                    throw;
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Both properties are read through the repository on each access rather than cached.
        /// </summary>
        private DbCommandParameters CommandParameters => repository.CommandParameters;
        private Data.Connections.DatabaseConnections.DatabaseConnection DatabaseConnection => repository.DatabaseConnection;

        /// <summary>
        /// The column names read here must match those returned by the QueryLog and GetAllLogs
        /// scripts, since both readers use this mapping.
        /// </summary>
        private LogEntryModel ExtractLogEntry(DbDataReader reader)
        {
            return new LogEntryModel
            {
                Date = reader.GetDateTime("Date"),
                LogLevel = GetLogLevel(reader.GetString("Level")),
                Logger = reader.GetString("Logger"),
                Message = reader.GetString("Message"),
                Exception = reader.GetString("Exception"),
                Properties = GetPropertiesDict(reader)
            };
        }

        /// <summary>
        /// An empty or null Properties column yields a new empty dictionary instead of a parse
        /// attempt.
        /// </summary>
        private Dictionary<string, string> GetPropertiesDict(DbDataReader reader)
        {
            var properties = reader.GetString("Properties");

            if (string.IsNullOrEmpty(properties))
            {
                return new Dictionary<string, string>();
            }

            return JsonConvert.DeserializeObject<Dictionary<string, string>>(properties, jsonSerializerSettings);
        }

        private string GetPropertiesJson(LogEntryModel logEntryModel)
        {
            if (logEntryModel.Properties.IsNullOrEmpty())
            {
                return string.Empty;
            }

            return JsonConvert.SerializeObject(logEntryModel.Properties, jsonSerializerSettings);
        }

        /// <summary>
        /// First tries the value as a Microsoft LogLevel name such as "Warning", or as a number,
        /// since Enum.TryParse accepts numeric strings; any other text goes through the conversion
        /// extension with Information as its fallback.
        /// </summary>
        private static LogLevel GetLogLevel(string stringValFromDatabase)
        {
            if (Enum.TryParse(stringValFromDatabase, out LogLevel level))
            {
                return level;
            }

            return stringValFromDatabase.ToMicrosoftLoggingLevelFromQuasaRia(LogLevel.Information);
        }

        /// <summary>
        /// Returns defaultValue, an empty string unless given, when the entry is null or its
        /// Properties lacks the key.
        /// </summary>
        private static string GetProperty(LogEntryModel logEntryModel, string propertyName, string defaultValue = "")
        {
            var result = defaultValue;

            if (logEntryModel?.Properties.TryGetValue(propertyName, out string property) == true)
            {
                result = property;
            }

            return result;
        }

        #endregion

        #region Variables

        /// <summary>
        /// Shared by serialization in Append and parsing in the readers, giving compact JSON with
        /// no embedded type names.
        /// </summary>
        private static readonly JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings
        {
            DefaultValueHandling = DefaultValueHandling.Include,
            Formatting = Formatting.None,
            TypeNameHandling = TypeNameHandling.None
        };

        #endregion
    }
}
