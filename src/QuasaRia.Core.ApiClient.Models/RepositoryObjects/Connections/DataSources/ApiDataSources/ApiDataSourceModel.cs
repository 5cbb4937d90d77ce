/*
 * Base model for data sources reached over an API. It adds a username, an encrypted password and a
 * per-page limit on query results.
 */
namespace QuasaRia.Core.ApiClient.Models.RepositoryObjects.Connections.DataSources.ApiDataSources
{
    public abstract class ApiDataSourceModel : DataSourceModel
    {
        public string Username { get; set; }
        public string EncryptedPassword { get; set; }
        public int MaxQueryResultsPerPage { get; set; }
    }
}
