/*
 * Registers the OLAP module's services with the dependency injection container.
 * DataFormatCollection is a singleton shared by every consumer, and every other registration is
 * transient, so each resolve creates a new instance.
 */
using QuasaRia.Core.CommonInterfaces.Schema;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex;
using QuasaRia.Core.IO;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats;
using QuasaRia.Core.Olap.Reports;
using Microsoft.Extensions.DependencyInjection;

namespace QuasaRia.Core.Olap
{
    public class IocModule : QuasaRiaIocModule
    {
        public override void Load(IServiceCollection services)
        {
            services.AddTransient<ISchemaIdentifier, Schema.SchemaIdentifier>();
            services.AddSingleton<DataFormatCollection>();
            services.AddTransient<IFile, File>();
            services.AddTransient<IDirectory, Directory>();
            services.AddTransient<PritenexAuthServiceFactory>();
            services.AddTransient<OlapReportRunner>();
        }
    }
}
