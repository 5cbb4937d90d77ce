/*
 * Holds the request body posted to the server to run one query against a data source.
 */
using System;

namespace QuasaRia.Core.Data.Connections.DataSources.ApiDatabaseConnections.Models;

public class ApiQueryRequestModel
{
    /// <summary>
    /// Id of the root data source the server should query.
    /// </summary>
    public Guid DataSourceId { get; set; }
    public QueryParameterCollectionDto QueryParameterCollection { get; set; }
    public string Query { get; set; }
    public bool IncludeSchemaInfo { get; set; }
}
