/*
 * Fetches the server's connections listing with one synchronous GET to a fixed relative URL and
 * returns it as a ConnectionsModel inside the base result wrapper.
 */
using QuasaRia.Core.ApiClient.Models.RepositoryObjects.Connections;
using QuasaRia.Core.QuasaRiaServerApi;

namespace QuasaRia.Core.ApiClient.RepositoryObjects
{
    public class QuasaRiaServerConnectionsApi : QuasaRiaServerControllerApi
    {
        private const string ConnectionsRelativeUrl = "Api/Connections/Connections";
        public QuasaRiaServerConnectionsApi(QuasaRiaServerApiConnection apiConnection) : base(apiConnection)
        {
        }
        public QuasaRiaServerApiResult<ConnectionsModel> Connections() => ApiGet<ConnectionsModel>(ConnectionsRelativeUrl);
    }
}
