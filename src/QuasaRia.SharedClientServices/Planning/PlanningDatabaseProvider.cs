/*
 * Performs the same planning operations directly against a planning database connection. Merge
 * procedures run one pair at a time. Header and fact inserts share one transaction opened by
 * UsingTransaction: the optional header table is merged first, then each fact table, and the
 * change table returned by each fact merge is scanned for a conflict. Both methods do their work
 * synchronously and return an already completed task.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Connections.DataSources.DatabaseConnections.Planning;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Exceptions;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Olap.Planning;

namespace QuasaRia.SharedClientServices.Planning
{
    public class PlanningDatabaseProvider : IPlanningDatabaseProvider
    {
        private readonly ILogger<PlanningDatabaseProvider> logger;

        public PlanningDatabaseProvider(ILogger<PlanningDatabaseProvider> logger)
        {
            this.logger = logger;
        }

        public Task GenerateAndRunMergeProcedureQueriesAsync(DataSource dataSource, IEnumerable<Tuple<Entity, DataTable>> mergeProcedureItems)
        {
            Contract.RequiresNotNull(dataSource, nameof(dataSource));
            // The data source must be a PlanningDatabaseConnection; the cast below relies on this
            // check.
            Contract.Requires(dataSource is PlanningDatabaseConnection, "Expected a PlanningDataSource");
            var connection = (PlanningDatabaseConnection)dataSource;

            // No transaction is passed here, so each merge procedure call runs on its own.
            foreach (Tuple<Entity, DataTable> tuple in mergeProcedureItems)
            {
                PlanningDatabaseSchema.RunMergeProcedureQuery(connection, tuple.Item1, tuple.Item2);
            }

            return Task.CompletedTask;
        }

        public Task InsertPlanningHeaderAndFactRecordsAsync(DataSource dataSource, Tuple<Entity, DataTable> headerTableInsertItem, IEnumerable<Tuple<Entity, DataTable>> factTableInsertItems)
        {
            Contract.RequiresNotNull(dataSource, nameof(dataSource));
            Contract.Requires(dataSource is PlanningDatabaseConnection, "Expected a PlanningDataSource");
            var connection = (PlanningDatabaseConnection)dataSource;

            connection.UsingTransaction(transaction =>
            {
                if (headerTableInsertItem != null)
                {
                    // Times only the header merge, for the debug message below.
                    var sw = Stopwatch.StartNew();
                    Entity headerTable = headerTableInsertItem.Item1;
                    PlanningDatabaseSchema.GenerateAndRunMergeQuery(connection, transaction, headerTable, headerTableInsertItem.Item2);

                    logger.LogDebugOnly(() => $"Inserted records in planning table '{headerTable.Name}' in {sw.ElapsedMilliseconds} ms.");
                }

                foreach (Tuple<Entity, DataTable> tuple in factTableInsertItems)
                {
                    DataTable changesTable = PlanningDatabaseSchema.GenerateAndRunMergeQuery(connection, transaction, tuple.Item1, tuple.Item2);
                    // Only fact merges are checked; the table returned by the header merge is not
                    // inspected.
                    CheckMergeChangesTable(changesTable);
                }

                return true;
            });

            return Task.CompletedTask;
        }

        /// <summary>
        /// Tables with zero or one row run no comparisons, because the loop stops one row before
        /// the end.
        /// </summary>
        private void CheckMergeChangesTable(DataTable changesTable)
        {
            // Iterate all rows and look for adjacent duplicate SCD2 update rows, added by the merge procedure
            for (var i = 0; i < changesTable.Rows.Count - 1; i++)
            {
                DataRow currentRow = changesTable.Rows[i];
                DataRow nextRow = changesTable.Rows[i + 1];
                // A conflict needs the first column to be the string UPDATE and every value to
                // equal the next row's. Example: (UPDATE, 7, A) followed by (UPDATE, 7, A) throws,
                // but the same two rows with another row between them do not.
                if ((currentRow[0] as string == "UPDATE") &&
                    currentRow.ItemArray.SequenceEqual(nextRow.ItemArray))
                {
                    logger.LogDebugOnly(() => "Detected update of previous submissions with additional dimensions, on row: " + string.Join(", ", currentRow.ItemArray.Select(o => o.ToString())));
                    throw new PlanningConflictException();
                }
            }
        }
    }
}
