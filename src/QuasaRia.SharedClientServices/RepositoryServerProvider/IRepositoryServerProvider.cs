using System.Threading.Tasks;
using QuasaRia.Core.ApiClient.Models.ServerVersion;
using QuasaRia.Core.GenericClasses;
using QuasaRia.Core.Web;

namespace QuasaRia.SharedClientServices.RepositoryServerProvider
{
    /// <summary>
    /// The QuasaRia server (repository) a client session works against, and the info it returned.
    /// </summary>
    public interface IRepositoryServerProvider
    {
        bool HasServerInfo { get; }

        QuasaRiaServerInfo ServerInfo { get; }

        string ServerUrl { get; }

        Task ClearRepositoryServer();

        Task<EmptyResult> SetRepositoryServerUrl(string repositoryUrl);

        Task<EmptyResult> SetRepositoryServerUrl(ServerUrl serverUrl);

        /// <summary>
        /// The server address to offer the user, or null when there is none.
        /// </summary>
        Task<string> TryGetRepositoryServerUrlToPopulate();
    }
}
