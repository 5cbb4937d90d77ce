// Stand-in for Sap.Data.Hana's HanaConnection: SAP HANA cannot run here, so it never opens.
using System;
using System.Data;
using System.Data.Common;

namespace Sap.Data.Hana
{
    public sealed class HanaConnection : DbConnection
    {
        public HanaConnection()
        {
        }

        public HanaConnection(string connectionString)
        {
            this.ConnectionString = connectionString;
        }

        public override string ConnectionString { get; set; }

        public override string Database => new HanaConnectionStringBuilder(this.ConnectionString).Database;

        public override string DataSource => new HanaConnectionStringBuilder(this.ConnectionString).Server;

        public override string ServerVersion => throw NotAvailable();

        public override ConnectionState State => ConnectionState.Closed;

        public override void Open() => throw NotAvailable();

        public override void Close()
        {
        }

        public override void ChangeDatabase(string databaseName) => throw NotAvailable();

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => throw NotAvailable();

        protected override DbCommand CreateDbCommand() => throw NotAvailable();

        private static Exception NotAvailable()
        {
            return new NotSupportedException("SAP HANA is not available here: this build uses a stand-in for the SAP HANA client (Sap.Data.Hana).");
        }
    }
}
