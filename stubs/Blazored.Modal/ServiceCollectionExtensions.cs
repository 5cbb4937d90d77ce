// Stand-in for Blazored.Modal's AddBlazoredModal.
using Blazored.Modal.Services;
using Microsoft.Extensions.DependencyInjection;

namespace Blazored.Modal
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Registers one IModalService per scope (per circuit).
        /// </summary>
        public static IServiceCollection AddBlazoredModal(this IServiceCollection services)
        {
            return services.AddScoped<IModalService, ModalService>();
        }
    }
}
