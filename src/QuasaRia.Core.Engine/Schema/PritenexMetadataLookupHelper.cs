/*
 * Fills attribute dimensions backed by Pritenex list lookups with members built from metadata API
 * lookup records. The public entry points pick out dimensions whose members aren't loaded and pass
 * them to FillMetadataLookupDimensionsWithMembersFromMetadata. That method blocks on the async
 * GetLookupsForDimensions. GetLookupsForDimensions checks the data source's ListLookupCache for
 * each list lookup name, fetches the names it lacks from the API in batches, and caches each
 * result for an hour. Each dimension then gets one non-database member per returned lookup.
 */
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex.Errors;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex.Models;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Reports;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Column = QuasaRia.Core.Data.Columns.Column;
using PritenexListLookupField = QuasaRia.Core.Data.Columns.Api.Pritenex.PritenexListLookupField;
using Variant = QuasaRia.Core.Data.Variant;
using Contract = QuasaRia.Core.Contracts.Contract;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;

namespace QuasaRia.Core.Engine.Schema
{
    /// <summary>
    /// Contains stuff to help fill the attribute dimensions that reference metadata lookups in the Pritenex metadata API.
    /// </summary>
    public class PritenexMetadataLookupHelper
    {
        /// <summary>
        /// Time to cache the response from the pritenex metadata API for list lookups.
        /// </summary>
        private const int ListLookupCacheItemExpirationSeconds = 3600;
        /// <summary>
        /// Caps the number of keys sent in one metadata request. For example, 95 distinct keys
        /// would go out as requests of 40, 40 and 15 keys.
        /// </summary>
        private const int MetaDataListLookupMaxItemsPerRequest = 40;

        /// <summary>
        /// Checks to see if any of the dimensions in a grid are dimensions with attribute metadata that 
        /// extract attribute members from a <see cref="PritenexMetadataLookupHelper"/>, and fills them if necessary.
        /// </summary>
        /// <remarks>
        /// Designed to be used in report data source validation, where a report parses the report template and may extract the attribute members using a 
        /// <see cref="DslParser"/> before the report is validated against it's external data sources using <see cref="IDataSource.ValidateAgainstReport(Report)"/>, 
        /// where validation is expected to fail if attribute members are null.
        /// </remarks>
        /// <param name="dimensionsInGrid"></param>
        /// <param name="cancellationToken"></param>
        public static void TryFillMetadataLookupDimensionsWithMembersFromMetadata(IEnumerable<Dimension> dimensionsInGrid, PritenexApiDataSource dataSource, CancellationToken cancellationToken)
        {
            // The query is deferred, so MembersLoaded is checked again each time it is enumerated.
            // Dimensions that don't implement IDimensionHasMetadataLookup are ignored.
            var unfilledMetadataLookupDimensions = dimensionsInGrid.OfType<IDimensionHasMetadataLookup>().Where(x => x.MembersLoaded == false);
            // Skips the Task and any API call when every lookup dimension is already filled.
            if (unfilledMetadataLookupDimensions.Any())
            {
                FillMetadataLookupDimensionsWithMembersFromMetadata(unfilledMetadataLookupDimensions, dataSource, cancellationToken);
            }
        }

        public static IEnumerable<Member> GetMetadataLookupAttributeMembers(IDimensionHasMetadataLookup dimensionWithMetadataLookup, PritenexApiDataSource dataSource, CancellationToken cancellationToken)
        {
            // Members that are already loaded are returned without touching the cache or the API.
            if (!dimensionWithMetadataLookup.MembersLoaded)
            {
                FillMetadataLookupDimensionsWithMembersFromMetadata(new IDimensionHasMetadataLookup[] { dimensionWithMetadataLookup }, dataSource, cancellationToken);
            }
            return dimensionWithMetadataLookup.Members;
        }

        /// <summary>
        /// Builds the lookups for each dimension from the cache where possible. Names not in the
        /// cache are requested once each, even when several dimensions share the same list lookup
        /// name.
        /// </summary>
        private static async Task<Dictionary<IDimensionHasMetadataLookup, List<Lookup>>> GetLookupsForDimensions(IEnumerable<IDimensionHasMetadataLookup> dimensionsWithMetadataLookup, PritenexApiDataSource dataSource, CancellationToken cancellationToken)
        {
            Dictionary<IDimensionHasMetadataLookup, List<Lookup>> result = new Dictionary<IDimensionHasMetadataLookup, List<Lookup>>();
            Dictionary<IDimensionHasMetadataLookup, String> dimensionsNeedingServerCalls = new Dictionary<IDimensionHasMetadataLookup, string>();

            foreach (var dimension in dimensionsWithMetadataLookup)
            {
                // Fails through a contract check unless the dimension is a
                // ColumnAttributeDimension with a single PritenexListLookupField source.
                var listLookupName = GetPritenexListLookupFieldFromDimensionColumnSource(dimension).ListLookupName;
                if (dataSource.ListLookupCache.TryGetValue(listLookupName, out List<Lookup> cachedResult))
                {
                    result[dimension] = cachedResult;
                }
                else
                {
                    dimensionsNeedingServerCalls[dimension] = listLookupName;
                }
            }

            if (dimensionsNeedingServerCalls.Any())
            {
                // Distinct stops a shared list lookup name from being requested twice.
                Dictionary<String, List<Lookup>> serverCallResult = await GetLookupsFromMetadataApi(dataSource, dimensionsNeedingServerCalls.Values.Distinct(), cancellationToken);
                foreach (var dimensionResult in dimensionsNeedingServerCalls)
                {
                    // GetLookupsFromMetadataApi throws for any requested key missing from the
                    // response, so every name looked up here is present.
                    List<Lookup> lookupResult = serverCallResult[dimensionResult.Value];
                    result[dimensionResult.Key] = lookupResult;
                    // Later calls within 3600 seconds read this entry instead of calling the API.
                    dataSource.ListLookupCache.Add(dimensionResult.Value, lookupResult, ListLookupCacheItemExpirationSeconds);
                }
            }

            return result;
        }

        /// <summary>
        /// Each lookup becomes a member whose code is LookupValue. The caption is
        /// LookupDescription, falling back to the value, so a lookup "A1" with no description gets
        /// the caption "A1".
        /// </summary>
        private static void CreateMetadataLookupAttributeMembers(IDimensionHasMetadataLookup dimensionWithMetadataLookup, List<Lookup> lookups)
        {
            var columnDimension = (ColumnAttributeDimension)dimensionWithMetadataLookup;
            foreach (var lookup in lookups)
            {
                Variant code = new Variant(lookup.LookupValue);
                Variant caption = new Variant(lookup.LookupDescription ?? lookup.LookupValue);
                columnDimension.CreateNonDatabaseMember(code, caption);
            }
        }

        private static PritenexListLookupField GetPritenexListLookupFieldFromDimensionColumnSource(IDimensionHasMetadataLookup dimension)
        {
            Contract.RequiresNotNull(dimension, nameof(dimension));
            // Dimensions must be ColumnAttributeDimension with exactly one source column of type
            // PritenexListLookupField, or a contract check fails.
            Contract.RequiresNotNull(dimension as ColumnAttributeDimension, $"Expected {dimension} to implement {nameof(IDimensionHasMetadataLookup)}");
            var dimensionAsColumn = dimension as ColumnAttributeDimension;
            // This check guarantees that Single() below finds exactly one source.
            Contract.Requires<InvalidOperationException>(dimensionAsColumn.Sources.Count == 1, $"Expected {dimension} to contain a single column source.");
            Column listLookupField = dimensionAsColumn.Sources.Single().Column;
            Contract.RequiresNotNull(listLookupField as PritenexListLookupField, $"Expected {listLookupField} to be of type {nameof(PritenexListLookupField)}.");
            return listLookupField as PritenexListLookupField;
        }

        /// <summary>
        /// Returns a map from each requested key to its usable lookups. A null response is handed
        /// to PritenexApiErrorHandler. A key absent from the response's records raises
        /// PritenexException.
        /// </summary>
        private static async Task<Dictionary<String, List<Lookup>>> GetLookupsFromMetadataApi(PritenexApiDataSource dataSource, IEnumerable<string> listLookupKeys, CancellationToken cancellationToken)
        {
            Dictionary<String, List<Lookup>> result = new Dictionary<string, List<Lookup>>();
            var logger = IocContainer.Instance.Get<IOldLogger>();

            //Send batches of 40 at a time to try and keep the metadata API responses quick
            foreach (var batchOfKeys in listLookupKeys.Batch(MetaDataListLookupMaxItemsPerRequest))
            {
                logger.Debug<PritenexMetadataLookupHelper>("Performing ListLookup Metadata API call for keys: " + batchOfKeys.JoinNonNullOrWhitespace(", "));

                // MetadataType "lookups" asks for list lookup definitions for the keys in this
                // batch.
                MetadataRequest request = new MetadataRequest()
                {
                    MetadataKeys = batchOfKeys.ToArray(),
                    MetadataType = "lookups"
                };
                var response = await dataSource.ExecuteMetadataRequest(request, cancellationToken);
                if (response?.Records == null)
                {
                    PritenexApiErrorHandler.ThrowError(dataSource, "Metadata request for list lookup returned a null response.");
                }
                //The server may not return results for a record if the list lookup doesnt exist in the instance.
                if (response.MissingKeys?.Any() == true)
                {
                    // Missing keys are only logged here. The loop below throws on the first
                    // requested key that isn't in Records.
                    logger.Warn<PritenexMetadataLookupHelper>("Metadata request for list lookup returned these missing keys: " + String.Join(", ", response.MissingKeys));
                }

                foreach (var key in batchOfKeys)
                {
                    if (response.Records.TryGetValue(key, out MetadataRecord serverRecordResult))
                    {
                        // Keeps only lookups with a non-empty value that are not disabled. A null
                        // Deprecate counts as not deprecated.
                        var records = serverRecordResult.LookupKeys.Where(x => !String.IsNullOrEmpty(x.LookupValue) && !x.LookupValueDisabled && x.Deprecate != true).ToList();
                        result[key] = records;
                    }
                    else
                    {
                        throw new PritenexException("The key " + key + " was not found in the metadata lookup response.", dataSource.Name);
                    }
                }
            }

            return result;
        }


        private static void FillMetadataLookupDimensionsWithMembersFromMetadata(IEnumerable<IDimensionHasMetadataLookup> dimensionsWithMetadataLookup, PritenexApiDataSource priteNexApiDataSource, CancellationToken cancellationToken)
        {
            // Task.Run runs the async lookup on the thread pool, and GetResult blocks the caller
            // until it finishes. Any exception is rethrown unwrapped rather than as an
            // AggregateException.
            var allDimensionsWithLookups = Task.Run<Dictionary<IDimensionHasMetadataLookup, List<Lookup>>>(async () => await GetLookupsForDimensions(dimensionsWithMetadataLookup, priteNexApiDataSource, cancellationToken)).GetAwaiter();

            // Members are created only after all lookups are fetched, so a failed fetch leaves
            // every dimension in this call without new members.
            foreach (var dimensionAndLookups in allDimensionsWithLookups.GetResult())
            {
                CreateMetadataLookupAttributeMembers(dimensionAndLookups.Key, dimensionAndLookups.Value);
            }
        }
    }
}
