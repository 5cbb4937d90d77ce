namespace QuasaRia.Core.ApiClient.Models.RepositoryObjects.Connections.DataSources.ApiDataSources.Pritenex
{
    /// <summary>
    /// Settings for the Pritenex API. Tenant and environment pick the target instance.
    /// </summary>
    public class PritenexApiDataSourceModel : ApiDataSourceModel
    {
        public string AuthenticationApiUrl { get; set; }
        /// <summary>
        /// When set, this is used in place of the release version that would otherwise apply.
        /// </summary>
        public string ReleaseVersionOverride { get; set; }
        public string PritenexTenant { get; set; }
        public string PritenexEnvironment { get; set; }
        public bool IsOpenDataSource { get; set; }
    }
}
