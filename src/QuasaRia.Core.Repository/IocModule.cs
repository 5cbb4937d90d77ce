using QuasaRia.Core.IoC;
using QuasaRia.Core.Repository.FileSystem.Providers;
using Microsoft.Extensions.DependencyInjection;

namespace QuasaRia.Core.Repository
{
    /// <summary>
    /// Registers the repository classes the programs take by injection: the file-system providers
    /// that read and write their local JSON settings files.
    /// </summary>
    public class IocModule : QuasaRiaIocModule
    {
        public override void Load(IServiceCollection services)
        {
            services.AddTransient<FileSystemRepositoryObjectProvider>();
            services.AddTransient<FileSystemRepositoryFolderProvider>();
        }
    }
}
