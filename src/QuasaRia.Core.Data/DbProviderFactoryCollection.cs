using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Data.SqlClient;
using QuasaRia.Core.Contracts;
using Microsoft.Extensions.DependencyInjection;

namespace QuasaRia.Core.Data
{
    /// <summary>
    /// A collection of <see cref="DbProviderFactory"/> implementations accessible via DbProviderFactoryName.
    /// </summary>
    public class DbProviderFactoryCollection
    {
        /// <summary>
        /// There is one shared instance per process. Every Use* call registers into it, and every
        /// injected copy reads from it.
        /// </summary>
        private static readonly DbProviderFactoryCollection instance = new DbProviderFactoryCollection();

        /// <summary>
        /// Provider names are looked up without regard to case, so "system.data.sqlite" finds the
        /// factory registered as "System.Data.SQLite".
        /// </summary>
        private readonly Dictionary<string, DbProviderFactory> factories = new Dictionary<string, DbProviderFactory>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// The constructor is private, so the collection can only be reached through the static
        /// instance.
        /// </summary>
        private DbProviderFactoryCollection()
        {
        }

        /// <summary>
        /// Registers this collection for constructor injection.
        /// </summary>
        /// <param name="services">Container to add the collection to as a transient dependency.</param>
        public static void RegisterInIoC(IServiceCollection services)
        {
            // Although the registration is transient, the lambda always returns the same static
            // instance. Every resolution therefore sees the same factories, including those
            // registered after this call.
            services.AddTransient(_ => instance);
        }

        /// <summary>
        /// Registers SQL Server as a supported data source provider 
        /// </summary>
        public static void UseSqlServer()
        {
            // SqlClientFactory.Instance is the library's shared singleton factory.
            instance.Register("System.Data.SqlClient", SqlClientFactory.Instance);
        }

        /// <summary>
        /// Registers SQLite as a supported data source provider 
        /// </summary>
        public static void UseSQLite()
        {
            instance.Register("System.Data.SQLite", SQLiteFactory.Instance);
        }

        /// <summary>
        /// Registers SAP HANA as a supported data source provider
        /// </summary>
        /// <param name="factory"></param>
        public static void UseSapHana(DbProviderFactory factory)
        {
            // The caller supplies the factory, so this collection needs no compile-time reference
            // to a HANA client library.
            instance.Register("Sap.Data.Hana", factory);
        }

        /// <summary>
        /// Looks up the factory registered under providerName. A null or empty name fails the
        /// contract check. A name that was never registered throws NotImplementedException.
        /// </summary>
        public DbProviderFactory GetFactory(string providerName)
        {
            Contract.RequiresNotNullOrEmpty(providerName, nameof(providerName));

            if (!factories.TryGetValue(providerName, out var factory))
            {
                throw new NotImplementedException($"DbProviderFactory '{providerName}' has not been registered with QuasaRiaDbProviderFactories.");
            }

            return factory;
        }

        private void Register(string providerName, DbProviderFactory instance)
        {
            Contract.RequiresNotNullOrEmpty(providerName, nameof(providerName));
            // Within this method, instance is the parameter and hides the static field.
            // Registering an existing name again replaces the earlier factory without an error.
            factories[providerName] = instance;
        }
    }
}
