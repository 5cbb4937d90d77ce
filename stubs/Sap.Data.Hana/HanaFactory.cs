// Stand-in for Sap.Data.Hana's HanaFactory: SAP HANA cannot run here.
using System.Data.Common;

namespace Sap.Data.Hana
{
    /// <summary>
    /// Provider factory; its connections refuse to open.
    /// </summary>
    public sealed class HanaFactory : DbProviderFactory
    {
        public static readonly HanaFactory Instance = new HanaFactory();

        private HanaFactory()
        {
        }

        public override DbConnection CreateConnection() => new HanaConnection();

        public override DbConnectionStringBuilder CreateConnectionStringBuilder() => new HanaConnectionStringBuilder();

        public override DbDataAdapter CreateDataAdapter() => new HanaDataAdapter();
    }

    public sealed class HanaDataAdapter : DbDataAdapter
    {
    }
}
