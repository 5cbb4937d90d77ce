/*
 * Carries out the planning database operations by sending them to a server API instead of running
 * them locally. Each table change arrives as a pair of an entity and a DataTable. The private
 * builders turn every pair into a MergeItem with the table serialized to Base64, and collect them
 * into one request per call. Failures from building the request, sending it or the API result are
 * rethrown as PlanningException. The exception is a conflict reported by the insert endpoint,
 * which surfaces as PlanningConflictException.
 */
using System;
using System.Data;
using System.Net;
using System.Threading.Tasks;
using QuasaRia.Core.ApiClient.Planning;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Engine.Helpers;
using QuasaRia.Core.Exceptions;
using QuasaRia.Core.Olap.Planning;
using QuasaRia.Core.ApiClient.Models.Planning;
using QuasaRia.Core.Contracts;
using Tuple = System.Tuple<QuasaRia.Core.Data.Entities.Entity, System.Data.DataTable>;
using System.Collections.Generic;

namespace QuasaRia.SharedClientServices.Planning
{
    public class PlanningDatabaseApiProvider : IPlanningDatabaseProvider
    {
        private readonly PlanningApi planningApi;

        public PlanningDatabaseApiProvider(PlanningApi planningApi)
        {
            this.planningApi = planningApi;
        }

        public async Task GenerateAndRunMergeProcedureQueriesAsync(DataSource dataSource, IEnumerable<Tuple> mergeProcedureItems)
        {
            // Checked outside the try, so a missing data source fails the contract directly rather
            // than being wrapped in PlanningException.
            Contract.RequiresNotNull(dataSource, nameof(dataSource));
            
            try
            {
                RunMergeProcedureQueriesRequest request = CreateRunMergeProcedureQueriesRequest(dataSource.Id, mergeProcedureItems);
                var result = await planningApi.GenerateAndRunMergeProcedureQueries(request);
                // EnsureSuccess sits inside the try, so an unsuccessful API result is also
                // reported as PlanningException, with the original exception as the inner one.
                result.EnsureSuccess();
            }
            catch (Exception ex)
            {
                throw new PlanningException("There was a problem interacting with the Planning Database via the API. See the logs for more info.", ex);
            }
        }

        public async Task InsertPlanningHeaderAndFactRecordsAsync(DataSource dataSource, Tuple headerTableInsertItem, IEnumerable<Tuple> factTableInsertItems)
        {
            Contract.RequiresNotNull(dataSource, nameof(dataSource));
            
            // Records the conflict so it can be thrown after the try; if it were thrown inside,
            // the catch below would wrap it in a generic PlanningException.
            bool throwConflict = false;
            try
            {
                InsertPlanningHeaderAndFactRecordsRequest request = CreateInsertRecordsRequest(dataSource.Id, headerTableInsertItem, factTableInsertItems);
                var result = await planningApi.InsertPlanningHeaderAndFactRecords(request);

                //work around to pass the exception via the API properly
                if (result.HttpStatusCode == HttpStatusCode.BadRequest && result.Errors.Contains("Planning Conflict Exception"))
                {
                    throwConflict = true;
                }
                else
                {
                    result.EnsureSuccess();
                }
            }
            catch (Exception ex)
            {
                throw new PlanningException("There was a problem interacting with the Planning Database via the API. See the logs for more info.", ex);
            }

            if (throwConflict)
            {
                throw new PlanningConflictException();
            }
        }

        private RunMergeProcedureQueriesRequest CreateRunMergeProcedureQueriesRequest(System.Guid dataSourceId, IEnumerable<Tuple> mergeProcedureItems)
        {
            var request = new RunMergeProcedureQueriesRequest
            {
                PlanningDataSourceId = dataSourceId,
                MergeProcedureItems = new List<MergeItem>(),
            };
            
            foreach (Tuple tuple in mergeProcedureItems)
            {
                MergeItem item = CreateMergeItem(tuple);
                request.MergeProcedureItems.Add(item);
            }

            return request;
        }

        private InsertPlanningHeaderAndFactRecordsRequest CreateInsertRecordsRequest(System.Guid dataSourceId, Tuple headerTableInsertItem, IEnumerable<Tuple> factTableInsertItems)
        {
            var request = new InsertPlanningHeaderAndFactRecordsRequest
            {
                PlanningDataSourceId = dataSourceId,
                FactTableInsertItems = new List<MergeItem>(),
            };
            // A null header pair yields a null HeaderTableInsertItem rather than an error, in line
            // with the optional header in the direct database provider.
            request.HeaderTableInsertItem = CreateMergeItem(headerTableInsertItem);

            foreach (Tuple tuple in factTableInsertItems)
            {
                MergeItem item = CreateMergeItem(tuple);
                request.FactTableInsertItems.Add(item);
            }
            
            return request;
        }

        /// <summary>
        /// Pairs the entity with its DataTable encoded as Base64 text, so the whole table is
        /// carried as a single string in the request.
        /// </summary>
        private static MergeItem CreateMergeItem(Tuple tuple)
        {
            if (tuple == null)
            {
                return null;
            }

            return new MergeItem
            {
                Table = tuple.Item1,
                DataTableBase64Serialized = DataTableSerializer.ConvertToBase64(tuple.Item2)
            };
        }
    }
}
