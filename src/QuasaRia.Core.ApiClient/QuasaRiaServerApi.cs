/*
 * Wires the server API clients into dependency injection and bundles three of them behind one
 * façade. AddQuasaRiaServerApi registers one QuasaRiaServerApiConnection per scope and every
 * client as transient, so each resolve gets new client objects that share the scope's connection.
 * QuasaRiaServerApi builds its folder, repository-object and permission clients directly from the
 * connection it is given instead of resolving them, so all three use that same connection.
 */
using QuasaRia.Core.ApiClient.Commands;
using QuasaRia.Core.ApiClient.Email;
using QuasaRia.Core.ApiClient.Folders;
using QuasaRia.Core.ApiClient.Logging;
using QuasaRia.Core.ApiClient.Permissions;
using QuasaRia.Core.ApiClient.Relationships;
using QuasaRia.Core.ApiClient.RepositoryObjects;
using QuasaRia.Core.QuasaRiaServerApi;

using Microsoft.Extensions.DependencyInjection;

namespace QuasaRia.Core.ApiClient
{
    public class QuasaRiaServerApi
    {
        public QuasaRiaServerFolderApi Folders { get; private set; }

        #region Repository
        public QuasaRiaServerRepositoryObjectsApi RepositoryObjects { get; private set; }

        #endregion

        public PermissionsApi Permissions { get; private set; }
        

        /// <summary>
        /// Creates its own client instances instead of taking them from the container, so a change
        /// to one of these clients' constructors has to be made here too.
        /// </summary>
        public QuasaRiaServerApi(QuasaRiaServerApiConnection apiConnection)
        {
            Folders = new QuasaRiaServerFolderApi(apiConnection);
            RepositoryObjects = new QuasaRiaServerRepositoryObjectsApi(apiConnection);
            Permissions = new PermissionsApi(apiConnection);
        }
    }

    public static class QuasaRiaServerApiExtensions
    {
        public static IServiceCollection AddQuasaRiaServerApi(this IServiceCollection serviceCollection)
        {
            // Scoped lifetime makes every transient client resolved in the same scope receive the
            // same connection object.
            serviceCollection.AddScoped<QuasaRiaServerApiConnection>();
            AddApiClientsAndRepository(serviceCollection);
            return serviceCollection;
        }

        private static void AddApiClientsAndRepository(IServiceCollection serviceCollection)
        {
            serviceCollection.AddTransient<QuasaRiaServerApi>();
            serviceCollection.AddTransient<QuasaRiaServerCommandApi>();
            serviceCollection.AddTransient<QuasaRiaServerFolderApi>();
            serviceCollection.AddTransient<QuasaRiaServerRepositoryObjectsApi>();
            serviceCollection.AddTransient<QuasaRiaServerRelationshipsApi>();
            serviceCollection.AddTransient<QuasaRiaServerConnectionsApi>();
            serviceCollection.AddTransient<QuasaRiaServerSettingsApi>();
            serviceCollection.AddTransient<QuasaRiaServerLoggingApi>();
            serviceCollection.AddTransient<DimensionSecurity.DimensionSecurityApi>();
            serviceCollection.AddTransient<PermissionsApi>();
            serviceCollection.AddTransient<EmailSettingsApi>();
            serviceCollection.AddTransient<WorkerServices.WorkerServiceApi>();
            serviceCollection.AddTransient<SchemaCache.QuasaRiaServerSchemaCacheApi>();
            serviceCollection.AddTransient<PopularUserReports.PopularUserReportsApi>();
            serviceCollection.AddTransient<Licencing.LicencingApi>();
            serviceCollection.AddTransient<Login.LoginApi>();
            serviceCollection.AddTransient<Chatbot.ChatbotApi>();
            serviceCollection.AddTransient<Planning.PlanningApi>();
            // ApiRepository's constructor takes five of the clients registered above, so those
            // registrations must stay in place for IQuasaRiaRepository to resolve.
            serviceCollection.AddTransient<QuasaRia.Core.Repository.IQuasaRiaRepository, Repository.ApiRepository>();
        }
    }
}
