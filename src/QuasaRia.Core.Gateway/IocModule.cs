/*
 * Registers one shared gateway services collection in the service container, bound to the gateways
 * folder and acting as the system user.
 */
using QuasaRia.Core.IoC;
using QuasaRia.Core.Repository.Folders;
using QuasaRia.Core.Repository.UserGroups;
using Microsoft.Extensions.DependencyInjection;

namespace QuasaRia.Core.Gateway
{
    public class IocModule : QuasaRiaIocModule
    {
        public IocModule()
            : base()
        {
        }

        public override void Load(IServiceCollection services)
        {
            var gatewayServicesCollection = new QuasaRiaGatewayServicesCollection(FolderType.GatewaysFolder, new SystemUser());
            // As a singleton, every consumer that resolves the collection gets this same instance.
            services.AddSingleton(gatewayServicesCollection);
        }
    }
}
