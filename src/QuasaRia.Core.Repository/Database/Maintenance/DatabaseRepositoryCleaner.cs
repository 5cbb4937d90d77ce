/*
 * Runs a provider-specific maintenance SQL script against the repository database to purge old
 * data. The script is loaded and its %%PURGEDAYS%% and %%KEEPVERSIONS%% placeholders are replaced
 * with values from CleanUpRepositoryOptions. It is then split into batches that run in order over
 * one open connection. Cancellation ends the run quietly, while any other failure is passed to the
 * repository's connection for translation before being rethrown.
 */
using System;
using System.Data.Common;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using QuasaRia.Core.Repository.Scripts;
using Microsoft.Extensions.Logging;

namespace QuasaRia.Core.Repository.Database.Maintenance
{
    /// <summary>
    /// Holds the cleaner's settings; PurgeDays and KeepVersions are substituted as plain integers
    /// into the script text, and ToString feeds the start log line.
    /// </summary>
    public class CleanUpRepositoryOptions
    {
        private static readonly TimeSpan DefaultTimeout = TimeSpan.FromMinutes(2);

        public int PurgeDays { get; set; }
        public int KeepVersions { get; set; }
        public TimeSpan DatabaseCommandTimeout { get; set; } = DefaultTimeout;
        public CancellationToken CancellationToken { get; set; } = CancellationToken.None;

        public override string ToString()
        {
            return string.Format("PurgeDays: {0}, KeepVersions: {1}", PurgeDays, KeepVersions);
        }
    }

    public class DatabaseRepositoryCleaner
    {
        private readonly DatabaseRepository repository;
        private readonly ILogger logger;

        public DatabaseRepositoryCleaner(DatabaseRepository repository, ILogger logger)
        {
            this.repository = repository;
            this.logger = logger;
        }

        public async Task CleanUpAsync(CleanUpRepositoryOptions options)
        {
            var sql = new ScriptProvider().RepositoryScript(this.repository.DatabaseProviderName, "Maintenance.CleanUpRepository.sql");
            sql = sql.Replace("%%PURGEDAYS%%", options.PurgeDays.ToString());
            sql = sql.Replace("%%KEEPVERSIONS%%", options.KeepVersions.ToString());
            // A batch separator is only a GO line with CRLF on both sides, and empty pieces are
            // dropped; for example "A\r\nGO\r\nB" yields two commands.
            var sqlCommands = sql.Split(new[] { "\r\nGO\r\n" }, StringSplitOptions.RemoveEmptyEntries);

            // Connection
            using (var dbConnection = this.repository.GetConnection())
            {
                try
                {
                    dbConnection.Open();

                    this.logger.LogInformation($"Starting to clean up repository with options: {options}");
                    var sw = Stopwatch.StartNew();

                    foreach (var step in sqlCommands)
                    {
                        // Checked before each batch, so batches that already ran stay applied when
                        // cancellation stops the loop midway.
                        options.CancellationToken.ThrowIfCancellationRequested();

                        var sqlCommand = this.repository.DbProviderFactory.CreateCommand();
                        sqlCommand.Connection = dbConnection;
                        sqlCommand.CommandText = step.Trim();
                        // The timeout is truncated to whole seconds, so the default two minutes
                        // gives 120.
                        sqlCommand.CommandTimeout = (int)options.DatabaseCommandTimeout.TotalSeconds;

                        // Pieces that are only whitespace after trimming are skipped instead of
                        // being sent to the database.
                        if (!string.IsNullOrWhiteSpace(sqlCommand.CommandText))
                            await sqlCommand.ExecuteNonQueryAsync(options.CancellationToken);
                    }

                    this.logger.LogInformation($"Finished cleaning up repository in {sw.ElapsedMilliseconds}ms.");
                }
                catch (OperationCanceledException)
                {
                    // Cancellation ends the clean-up without an error.
                }
                catch (Exception ex)
                {
                    // This may throw a translated database exception; if it returns, the bare
                    // throw rethrows the original with its stack intact.
                    this.repository.DatabaseConnection.ThrowDatabaseExceptionIfPossible(ex);
                    throw;
                }
            }
        }
    }
}
