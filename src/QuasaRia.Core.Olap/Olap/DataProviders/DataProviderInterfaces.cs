using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;

using QuasaRia.Core.Catalog;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Connections;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders.Planning;
using QuasaRia.Core.Olap.Caching;
using QuasaRia.Core.Olap.Elements.Dimensions.Connections;
using QuasaRia.Core.Olap.Elements.Members.Connections;
using QuasaRia.Core.Olap.Reports.Progress;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Reports.Olap;
using System.Xml.Linq;

namespace QuasaRia.Core.Olap.DataProviders
{
    using Catalog = QuasaRia.Core.Data.Connections.Catalogs.Catalog;

    /// <summary>
    /// The loaded data providers, one per connection member, with the connection dimension built
    /// from them.
    /// </summary>
    public interface IDataProviderCollection
    {
        /// <summary>
        /// Returns a set of exceptions pertaining to failures in validation where a catalog could be found, but one
        /// or both of the XML files could not be loaded.
        /// </summary>
        Dictionary<Connection, Exception> CatalogValidationExceptions { get; }

        ConnectionDimension ConnectionDimension { get; }

        IDataProvider Get(ConnectionMember member);

        IEnumerable<IDataProvider> GetAll();
        
        RefreshDataProvidersResult Refresh();

        /// <summary>
        ///     This is needed for 'temporary' reports like cube filters, used when the actual connection has not previously
        ///     been persisted to the database.
        /// </summary>
        IDataProvider CreateDataProvider(Connection connection,
                                         DataSource dataSource,
                                         CatalogXmlNavigator catalogXmlNavigator,
                                         CatalogXmlNavigator customerOverridesXmlNavigator);

        /// <summary>
        ///     Creates a data provider which is not persisted to the database.
        /// </summary>
        IDataProvider CreateTemporaryDataProvider(DataSource erpDataSource, Catalog catalog, Data.Connections.DataSources.DatabaseConnections.Planning.PlanningDatabaseConnection planningDataSource = null);
        void ClearDataProviders();
    }

    public interface IDataProviderFactory
    {
        /// <summary>
        /// Used for both main and planning providers; the same connection member may be passed for
        /// both.
        /// </summary>
        IDataProvider CreateDataProvider(DataSource dataSource,
                                         ConnectionMember connectionMember,
                                         string connectionName,
                                         ICatalogProvider catalogProvider,
                                         XElement dataDictionaryProviderElement);
    }

    public interface IDataProvider
    {
        ISchemaProvider Schema { get; }
        ICatalogProvider CatalogProvider { get; }
        DataSource DataSource { get; }
        string ConnectionName { get; set; }
        ConnectionMember ConnectionMember { get; }
        /// <summary>
        /// Null when the connection has no planning data source.
        /// </summary>
        IPlanningDataProvider PlanningDataProvider { get; set; }

        void Fill(ITupleCache tupleCache, OlapQueryProgress olapQueryProgress);

        DataTable ExecuteQuery(string query, QueryParameterCollection parameters, CancellationToken cancellationToken);

        IEnumerable<GeneratedQueryForDebug> GenerateDebugQuery(OlapReportSpec reportSpec);

        DataSet GenerateDebugDataSet(OlapReportSpec reportSpec, CancellationToken cancellationToken);

        /// <summary>
        /// Tells whether this provider takes part in the given report spec.
        /// </summary>
        bool IsActive(OlapReportSpec spec);
    }

    /// <summary>
    /// Result of a provider query carried as a DataSet.
    /// </summary>
    public interface IDataProviderResult
    {
        DataSet Data { get; }
    }
}
