/*
 * Variant of the API provider that parses responses with PritenexAggregateApiResultParser. Before
 * each query run, it asks PritenexMetadataLookupHelper to fill the metadata lookup dimensions in
 * the report grid with members. After that step the base Fill does all querying, paging and tuple
 * generation unchanged.
 */
using QuasaRia.Core.Catalog;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex;
using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.Parsers;
using QuasaRia.Core.Engine.Schema;
using QuasaRia.Core.Olap.Caching;
using QuasaRia.Core.Olap.Elements.Members.Connections;
using QuasaRia.Core.Olap.Reports.Progress;

namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex
{
    public class PritenexApiDataProvider : ApiDataProvider
    {
        public PritenexApiDataProvider(ConnectionMember connectionMember,
                                        string connectionName,
                                        PritenexApiDataSource priteNexApiDataSource,
                                        ICatalogProvider catalogProvider)
            : base(connectionMember,
                connectionName,
                priteNexApiDataSource,
                catalogProvider,
                new PritenexAggregateApiResultParser())
        {
        }

        /// <summary>
        /// The lookup step runs first and gets the same cancellation token as the queries; the cast
        /// assumes DataSource is the PritenexApiDataSource passed to the constructor.
        /// </summary>
        public override void Fill(ITupleCache tupleCache, OlapQueryProgress olapQueryProgress)
        {
            PritenexMetadataLookupHelper
                .TryFillMetadataLookupDimensionsWithMembersFromMetadata(
                    olapQueryProgress.OlapQueryResult
                        .ReportSpec.DimensionsInGrid,
                    (PritenexApiDataSource)DataSource,
                    olapQueryProgress.CancellationToken);

            base.Fill(tupleCache, olapQueryProgress);
        }
    }
}
