/*
 * Persists and queries scheduler run history: one record per scheduled workflow run and one per
 * task within a run. Every public method follows the same pattern. It loads a provider-specific
 * SQL script by name through ScriptProvider, keyed on the repository's DatabaseProviderName. It
 * then builds a command from the repository's DbProviderFactory, binds parameters through the
 * repository's CommandParameters helpers, opens a fresh connection from GetConnection, executes
 * and closes. Read methods turn each row into a model through ExtractWorkflowResultModel or
 * ExtractTaskRunResultModel. No connection or command is kept between calls; the only state shared
 * is the injected repository and the script provider.
 */
namespace QuasaRia.Core.Repository.Database.Providers
{
    using QuasaRia.Core.Contracts;
    using QuasaRia.Core.Extensions;
    using QuasaRia.Core.Repository.Providers;
    using QuasaRia.Core.Repository.Scripts;
    using QuasaRia.Core.Scheduler;
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Linq;

    /// <summary>
    /// Implements IRepositorySchedulerProvider on top of a DatabaseRepository, so the SQL dialect
    /// used follows the provider name that repository reports.
    /// </summary>
    public class DatabaseRepositorySchedulerProvider : IRepositorySchedulerProvider
    {
        /// <summary>
        /// Column and parameter names for task result rows. Each string is used both when binding
        /// parameters on writes and when reading columns back in ExtractTaskRunResultModel, so
        /// renaming one must be matched in every SQL script that uses it.
        /// </summary>
        private const string TaskRunResult_ScheduledWorkflowResultIdName = "ScheduledWorkflowResultId";
        private const string TaskRunResult_TaskIdName = "TaskId";
        private const string TaskRunResult_TaskDescriptionName = "TaskDescription";
        private const string TaskRunResult_DateStartedName = "DateStarted";
        private const string TaskRunResult_DateFinishedName = "DateFinished";
        private const string TaskRunResult_ExceptionName = "Exception";

        /// <summary>
        /// Column and parameter names for workflow result rows. DateFinished has the same text as
        /// the task constant above, and the SchedulerService column is read back into the model's
        /// WorkerService property.
        /// </summary>
        private const string ScheduledWorkflowResult_ScheduledWorkflowIdName = "ScheduledWorkflowId";
        /// <summary>
        /// The constant name says start, but the column it binds and reads is DateScheduled, filled
        /// from the model's DateScheduled on create.
        /// </summary>
        private const string ScheduledWorkflowResult_ScheduledStartName = "DateScheduled";
        private const string ScheduledWorkflowResult_SerializedWorkflowName = "SerializedWorkflow";
        private const string ScheduledWorkflowResult_SchedulerServiceName = "SchedulerService";
        private const string ScheduledWorkflowResult_DateFinishedName = "DateFinished";
        private const string ScheduledWorkflowResult_StatusName = "Status";
        private const string ScheduledWorkflowResult_RunNow = "RunNow";

        private const string IdParameterName = "id";

        private readonly DatabaseRepository repository;
        /// <summary>
        /// Script source shared by all methods except CreateWorkflowTaskResult, which builds its
        /// own instance locally.
        /// </summary>
        private readonly Scripts.ScriptProvider scriptProvider;

        /// <summary>
        /// Both properties forward to the repository on each access, so they reflect its current
        /// parameter helper and connection at the time of the call.
        /// </summary>
        private DbCommandParameters CommandParameters => repository.CommandParameters;

        private QuasaRia.Core.Data.Connections.DatabaseConnections.DatabaseConnection DatabaseConnection => repository.DatabaseConnection;

        public DatabaseRepositorySchedulerProvider(DatabaseRepository repository)
        {
            // Rejects a null repository up front, since every method dereferences it.
            Contract.RequiresNotNull(repository, nameof(repository));
            this.repository = repository;
            scriptProvider = new Scripts.ScriptProvider();
        }

        /// <summary>
        /// Inserts one task result row, linked to its parent workflow result through
        /// ScheduledWorkflowResultId. All seven fields of the record are bound, including the
        /// finish date and the exception text.
        /// </summary>
        public void CreateWorkflowTaskResult(WorkflowTaskResult record)
        {
            var scriptProvider = new Scripts.ScriptProvider();
            var query = scriptProvider.RepositoryScript(repository.DatabaseProviderName, "Scheduler.Results.Tasks.CreateTaskResult.sql");

            using (var connection = repository.GetConnection())
            {
                try
                {
                    var command = repository.DbProviderFactory.CreateCommand();
                    CommandParameters.AddIdParameter(command, record.Id);
                    CommandParameters.Scheduler.AddGuidParameter(command, TaskRunResult_ScheduledWorkflowResultIdName, record.ScheduledWorkflowResultId);
                    CommandParameters.Scheduler.AddGuidParameter(command, TaskRunResult_TaskIdName, record.TaskId);
                    CommandParameters.Scheduler.AddStringParameter(command, TaskRunResult_TaskDescriptionName, record.TaskDescription);
                    CommandParameters.Scheduler.AddDateTimeParameter(command, TaskRunResult_DateStartedName, record.DateStarted);
                    CommandParameters.Scheduler.AddDateTimeParameter(command, TaskRunResult_DateFinishedName, record.DateFinished);
                    CommandParameters.Scheduler.AddStringParameter(command, TaskRunResult_ExceptionName, record.ExceptionDetails);

                    // The command gets its connection and text before Open, so the only work done
                    // while the connection is open is the single execute.
                    command.Connection = connection;
                    command.CommandText = query;
                    connection.Open();
                    command.ExecuteNonQuery();
                    // Close sits inside the try; when an exception is thrown, the using block
                    // still disposes the connection.
                    connection.Close();
                }
                catch (Exception ex)
                {
                    // Lets the connection translate the failure into a database-specific
                    // exception. If it returns without throwing, the bare throw rethrows the
                    // original exception with its stack trace intact. Every method below repeats
                    // this pattern.
                    DatabaseConnection.ThrowDatabaseExceptionIfPossible(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Inserts the header row for one workflow run. Unlike the other fields, the scheduler
        /// service column is not taken from the record: it is always written as the literal Not
        /// Sent Yet, and the record's WorkerService value is not used here.
        /// </summary>
        public void CreateWorkflowResult(WorkflowResult record)
        {
            string query = scriptProvider.RepositoryScript(repository.DatabaseProviderName, "Scheduler.Results.CreateWorkflowResult.sql");
            using (var connection = repository.GetConnection())
            {
                try
                {
                    var command = repository.DbProviderFactory.CreateCommand();

                    CommandParameters.AddIdParameter(command, record.Id);
                    CommandParameters.Scheduler.AddGuidParameter(command, ScheduledWorkflowResult_ScheduledWorkflowIdName, record.ScheduledWorkflowId);
                    CommandParameters.Scheduler.AddDateTimeParameter(command, ScheduledWorkflowResult_ScheduledStartName, record.DateScheduled);
                    CommandParameters.Scheduler.AddStringParameter(command, ScheduledWorkflowResult_SerializedWorkflowName, record.SerializedWorkflow);
                    CommandParameters.Scheduler.AddStringParameter(command, ScheduledWorkflowResult_SchedulerServiceName, "Not Sent Yet");
                    CommandParameters.Scheduler.AddStatusParameter(command, ScheduledWorkflowResult_StatusName, record.Status);
                    // RunNow is bound as a boolean and read back with GetBoolean in
                    // ExtractWorkflowResultModel.
                    CommandParameters.Scheduler.AddBooleanParameter(command, ScheduledWorkflowResult_RunNow, record.RunNow);

                    command.Connection = connection;
                    command.CommandText = query;
                    connection.Open();
                    command.ExecuteNonQuery();
                    connection.Close();
                }
                catch (Exception ex)
                {
                    DatabaseConnection.ThrowDatabaseExceptionIfPossible(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Marks a run as finished by writing its finish time and final status against the row with
        /// the given id. Nothing else on the row is bound.
        /// </summary>
        public void UpdateWorkflowResult(Guid id, DateTime dateFinished, WorkflowStatus status)
        {
            var query = scriptProvider.RepositoryScript(repository.DatabaseProviderName, "Scheduler.Results.UpdateFinished.sql");

            using (var connection = repository.GetConnection())
            {
                try
                {
                    var command = repository.DbProviderFactory.CreateCommand();

                    CommandParameters.AddIdParameter(command, id);
                    CommandParameters.Scheduler.AddDateTimeParameter(command, ScheduledWorkflowResult_DateFinishedName, dateFinished);
                    CommandParameters.Scheduler.AddStatusParameter(command, ScheduledWorkflowResult_StatusName, status);

                    command.Connection = connection;
                    command.CommandText = query;
                    connection.Open();
                    command.ExecuteNonQuery();
                    connection.Close();
                }
                catch (Exception ex)
                {
                    DatabaseConnection.ThrowDatabaseExceptionIfPossible(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Changes only the status of one run; unlike UpdateWorkflowResult, no finish date is
        /// bound.
        /// </summary>
        public void UpdateResultStatus(Guid id, WorkflowStatus newStatus)
        {
            var query = scriptProvider.RepositoryScript(repository.DatabaseProviderName, "Scheduler.Results.UpdateStatus.sql");

            using (var connection = repository.GetConnection())
            {
                try
                {
                    var command = repository.DbProviderFactory.CreateCommand();

                    CommandParameters.AddIdParameter(command, id);
                    CommandParameters.Scheduler.AddStatusParameter(command, ScheduledWorkflowResult_StatusName, newStatus);

                    command.Connection = connection;
                    command.CommandText = query;
                    connection.Open();
                    command.ExecuteNonQuery();
                    connection.Close();
                }
                catch (Exception ex)
                {
                    DatabaseConnection.ThrowDatabaseExceptionIfPossible(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Bulk update with no id bound. It binds Error under the Status name and ErrorAcknowledged
        /// under NewStatus, so any limiting to matching rows is left to the script rather than this
        /// code.
        /// </summary>
        public void UpdateAllErrorStatusToErrorAcknowledged()
        {
            var query = scriptProvider.RepositoryScript(repository.DatabaseProviderName, "Scheduler.Results.BulkUpdateRunStatus.sql");

            using (var connection = repository.GetConnection())
            {
                try
                {
                    var command = repository.DbProviderFactory.CreateCommand();

                    // Two separate parameter names are needed because both values are statuses,
                    // and one name cannot carry two values in the same command.
                    CommandParameters.Scheduler.AddStatusParameter(command, "NewStatus", WorkflowStatus.ErrorAcknowledged);
                    CommandParameters.Scheduler.AddStatusParameter(command, ScheduledWorkflowResult_StatusName, WorkflowStatus.Error);

                    command.Connection = connection;
                    command.CommandText = query;
                    connection.Open();
                    command.ExecuteNonQuery();
                    connection.Close();
                }
                catch (Exception ex)
                {
                    DatabaseConnection.ThrowDatabaseExceptionIfPossible(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns every row the GetAll script yields, in the order it yields them. numRecords is
        /// passed through as the NumRecords parameter, and any limit it imposes is applied by the
        /// script. With no rows, the result is an empty list, never null.
        /// </summary>
        public IEnumerable<WorkflowResult> GetAllWorkflowResults(long numRecords)
        {
            var records = new List<WorkflowResult>();
            using (var connection = repository.GetConnection())
            {
                try
                {
                    var command = repository.DbProviderFactory.CreateCommand();
                    var query = scriptProvider.RepositoryScript(repository.DatabaseProviderName, "Scheduler.Results.GetAll.sql");
                    command.CommandText = query;
                    command.Connection = connection;
                    CommandParameters.Scheduler.AddNumberParameter(command, "NumRecords", numRecords);
                    connection.Open();

                    // All rows are copied into the list before the connection closes, so callers
                    // get a fully loaded list and no live reader.
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            records.Add(ExtractWorkflowResultModel(reader));
                        }
                    }

                    connection.Close();
                }
                catch (Exception ex)
                {
                    DatabaseConnection.ThrowDatabaseExceptionIfPossible(ex);
                    throw;
                }
            }

            return records;
        }

        /// <summary>
        /// Looks up a single run by id. Returns null when no row matches; if the script returned
        /// more than one row, only the first would be used.
        /// </summary>
        public WorkflowResult GetWorkflowResult(Guid workflowResultId)
        {
            WorkflowResult record = null;
            using (var connection = repository.GetConnection())
            {
                try
                {
                    var command = repository.DbProviderFactory.CreateCommand();
                    var query = scriptProvider.RepositoryScript(repository.DatabaseProviderName, "Scheduler.Results.Get.sql");

                    CommandParameters.AddIdParameter(command, workflowResultId);

                    command.CommandText = query;
                    command.Connection = connection;
                    connection.Open();

                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            record = ExtractWorkflowResultModel(reader);
                        }
                    }

                    connection.Close();
                }
                catch (Exception ex)
                {
                    DatabaseConnection.ThrowDatabaseExceptionIfPossible(ex);
                    throw;
                }
            }

            return record;
        }

        /// <summary>
        /// Returns the first row the GetLastForWorkflow script yields for this workflow, or null if
        /// the workflow has no runs. Which run counts as last depends on the script's ordering,
        /// since this code takes whatever row comes first.
        /// </summary>
        public WorkflowResult GetLastResultForWorkflow(Guid workflowId)
        {
            WorkflowResult record = null;
            using (var connection = repository.GetConnection())
            {
                try
                {
                    var command = repository.DbProviderFactory.CreateCommand();
                    var query = scriptProvider.RepositoryScript(repository.DatabaseProviderName, "Scheduler.Results.GetLastForWorkflow.sql");
                    command.CommandText = query;
                    // The workflow id is bound under ScheduledWorkflowId, the same name used for
                    // that column on insert.
                    CommandParameters.Scheduler.AddGuidParameter(command, ScheduledWorkflowResult_ScheduledWorkflowIdName, workflowId);
                    command.Connection = connection;
                    connection.Open();

                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            record = ExtractWorkflowResultModel(reader);
                        }
                    }

                    connection.Close();
                }
                catch (Exception ex)
                {
                    DatabaseConnection.ThrowDatabaseExceptionIfPossible(ex);
                    throw;
                }
            }

            return record;
        }

        /// <summary>
        /// Works like GetLastResultForWorkflow but reads every row, returning an empty list when
        /// the workflow has never run.
        /// </summary>
        public IEnumerable<WorkflowResult> GetAllResultsForWorkflow(Guid workflowId)
        {
            var records = new List<WorkflowResult>();
            using (var connection = repository.GetConnection())
            {
                try
                {
                    var command = repository.DbProviderFactory.CreateCommand();
                    var query = scriptProvider.RepositoryScript(repository.DatabaseProviderName, "Scheduler.Results.GetAllForWorkflow.sql");
                    command.CommandText = query;
                    CommandParameters.Scheduler.AddGuidParameter(command, ScheduledWorkflowResult_ScheduledWorkflowIdName, workflowId);
                    command.Connection = connection;
                    connection.Open();

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            records.Add(ExtractWorkflowResultModel(reader));
                        }
                    }

                    connection.Close();
                }
                catch (Exception ex)
                {
                    DatabaseConnection.ThrowDatabaseExceptionIfPossible(ex);
                    throw;
                }
            }

            return records;
        }

        /// <summary>
        /// Takes no parameters. The script decides which row counts as latest for each workflow,
        /// and each row it returns becomes one result.
        /// </summary>
        public IEnumerable<WorkflowResult> GetLatestWorkflowResults()
        {
            var records = new List<WorkflowResult>();
            using (var connection = repository.GetConnection())
            {
                try
                {
                    var command = repository.DbProviderFactory.CreateCommand();
                    var query = scriptProvider.RepositoryScript(repository.DatabaseProviderName, "Scheduler.Results.GetLatestResultForEachWorkflow.sql");
                    command.CommandText = query;
                    command.Connection = connection;
                    connection.Open();

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            records.Add(ExtractWorkflowResultModel(reader));
                        }
                    }

                    connection.Close();
                }
                catch (Exception ex)
                {
                    DatabaseConnection.ThrowDatabaseExceptionIfPossible(ex);
                    throw;
                }
            }

            return records;
        }

        /// <summary>
        /// Loads the task rows that belong to one workflow run, matched on
        /// ScheduledWorkflowResultId rather than the task's own id. The script is loaded outside
        /// the try, so a failure in the script lookup escapes without passing through the database
        /// exception translation.
        /// </summary>
        public IEnumerable<WorkflowTaskResult> GetTaskResultsForWorkflowResult(Guid workflowResultId)
        {
            var records = new List<WorkflowTaskResult>();
            var query = scriptProvider.RepositoryScript(repository.DatabaseProviderName, "Scheduler.Results.Tasks.GetAllForWorkflowResult.sql");

            using (var connection = repository.GetConnection())
            {
                try
                {
                    var command = repository.DbProviderFactory.CreateCommand();
                    CommandParameters.Scheduler.AddGuidParameter(command, TaskRunResult_ScheduledWorkflowResultIdName, workflowResultId);
                    command.CommandText = query;
                    command.Connection = connection;
                    connection.Open();

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            records.Add(ExtractTaskRunResultModel(reader));
                        }
                    }

                    connection.Close();
                }
                catch (Exception ex)
                {
                    DatabaseConnection.ThrowDatabaseExceptionIfPossible(ex);
                    throw;
                }
            }

            return records;
        }

        /// <summary>
        /// Returns runs whose status is any of the given codes. The script text carries a {0}
        /// placeholder that receives a comma-separated list of parameter names built here, one per
        /// status.
        /// </summary>
        public IEnumerable<WorkflowResult> GetWorkflowResultsWithStatus(IEnumerable<WorkflowStatus> statusCodes)
        {
            var results = new List<WorkflowResult>();
            using (var connection = repository.GetConnection())
            {
                try
                {
                    var command = repository.DbProviderFactory.CreateCommand();

                    // need to build up the parameter names so each one is unique
                    var statusParameterNames = new List<string>();
                    // Count() and ElementAt(i) each enumerate statusCodes. A lazily evaluated
                    // sequence is therefore re-run on every pass and must yield the same items in
                    // the same order each time.
                    for (int i = 0; i < statusCodes.Count(); i++)
                    {
                        // The raw name is suffixed with the loop index, so two statuses give
                        // Status0 and Status1.
                        var name = $"{ScheduledWorkflowResult_StatusName}{i}";
                        // The list holds each name in the provider's command syntax from
                        // FormatCommandParameterName, while the parameter itself is added under
                        // the raw name, as with the other helper calls in this file.
                        statusParameterNames.Add(repository.DatabaseConnection.DataSourceProperties.FormatCommandParameterName(name));
                        // Statuses are bound as their integer values, the same form
                        // ExtractWorkflowResultModel casts back with GetInt32.
                        CommandParameters.Scheduler.AddNumberParameter(command, name, (int)statusCodes.ElementAt(i));
                    }

                    var query = scriptProvider.RepositoryScript(repository.DatabaseProviderName, "Scheduler.Results.GetAllWithStatus.sql");
                    // string.Format fills {0} in the script with the joined names, for example the
                    // formatted names for Status0 and Status1 separated by a comma and a space.
                    // Any other literal braces in the script must be doubled to survive this call.
                    command.CommandText = string.Format(query, statusParameterNames.JoinNonNullOrWhitespace(", "));
                    command.Connection = connection;
                    connection.Open();

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            results.Add(ExtractWorkflowResultModel(reader));
                        }
                    }

                    connection.Close();
                }
                catch (Exception ex)
                {
                    DatabaseConnection.ThrowDatabaseExceptionIfPossible(ex);
                    throw;
                }
            }

            return results;
        }

        /// <summary>
        /// Counts runs in Error status through the CountOfWorkflowsWithStatus script and reports
        /// whether that count is above zero.
        /// </summary>
        public bool HasWorkflowErrors()
        {
            var result = false;
            using (var connection = repository.GetConnection())
            {
                try
                {
                    var command = repository.DbProviderFactory.CreateCommand();
                    var query = scriptProvider.RepositoryScript(repository.DatabaseProviderName, "Scheduler.Results.CountOfWorkflowsWithStatus.sql");
                    command.CommandText = query;
                    CommandParameters.Scheduler.AddNumberParameter(command, ScheduledWorkflowResult_StatusName, (int)WorkflowStatus.Error);
                    command.Connection = connection;
                    connection.Open();

                    // Convert.ToInt32 turns a null scalar into 0, so a null result means no
                    // errors; a count such as 3 gives true.
                    result = Convert.ToInt32(command.ExecuteScalar()) > 0;

                    connection.Close();
                }
                catch (Exception ex)
                {
                    DatabaseConnection.ThrowDatabaseExceptionIfPossible(ex);
                    throw;
                }
            }

            return result;
        }

        /// <summary>
        /// Maps the current reader row to a task result by column name, so the SELECT in each task
        /// script must expose every column named here. Both dates are marked as UTC.
        /// </summary>
        private WorkflowTaskResult ExtractTaskRunResultModel(DbDataReader reader)
        {
            return new WorkflowTaskResult()
            {
                Id = reader.GetGuid(nameof(WorkflowTaskResult.Id)),
                ScheduledWorkflowResultId = reader.GetGuid(TaskRunResult_ScheduledWorkflowResultIdName),
                TaskId = reader.GetGuid(TaskRunResult_TaskIdName),
                TaskDescription = reader.GetString(TaskRunResult_TaskDescriptionName),
                DateStarted = reader.GetDateTimeSpecifyKind(TaskRunResult_DateStartedName, DateTimeKind.Utc),
                DateFinished = reader.GetDateTimeSpecifyKind(TaskRunResult_DateFinishedName, DateTimeKind.Utc),
                ExceptionDetails = reader.GetString(TaskRunResult_ExceptionName),
            };
        }

        /// <summary>
        /// Maps one row to a workflow result. Every workflow query above relies on it, so each
        /// workflow script must return all eight columns under these names.
        /// </summary>
        private WorkflowResult ExtractWorkflowResultModel(DbDataReader reader)
        {
            return new WorkflowResult
            {
                Id = reader.GetGuid(nameof(WorkflowResult.Id)),
                ScheduledWorkflowId = reader.GetGuid(ScheduledWorkflowResult_ScheduledWorkflowIdName),
                DateScheduled = reader.GetDateTimeSpecifyKind(ScheduledWorkflowResult_ScheduledStartName, DateTimeKind.Utc),
                DateFinished = reader.GetDateTimeSpecifyKind(ScheduledWorkflowResult_DateFinishedName, DateTimeKind.Utc),
                Status = (WorkflowStatus)reader.GetInt32(ScheduledWorkflowResult_StatusName),
                SerializedWorkflow = reader.GetString(ScheduledWorkflowResult_SerializedWorkflowName),
                WorkerService = reader.GetString(ScheduledWorkflowResult_SchedulerServiceName),
                RunNow = reader.GetBoolean(ScheduledWorkflowResult_RunNow),
            };
        }
    }
}
