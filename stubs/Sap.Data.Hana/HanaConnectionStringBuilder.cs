// Stand-in for Sap.Data.Hana's HanaConnectionStringBuilder.
using System.Data.Common;

namespace Sap.Data.Hana
{
    /// <summary>
    /// Builds and reads HANA connection strings, e.g. "Server=host:30015;Database=HDB;UserName=u;Password=p".
    /// </summary>
    public sealed class HanaConnectionStringBuilder : DbConnectionStringBuilder
    {
        public HanaConnectionStringBuilder()
        {
        }

        public HanaConnectionStringBuilder(string connectionString)
        {
            this.ConnectionString = connectionString;
        }

        /// <summary>
        /// Host, or "host:port".
        /// </summary>
        public string Server
        {
            get => this.Get(nameof(this.Server));
            set => this[nameof(this.Server)] = value;
        }

        public string Database
        {
            get => this.Get(nameof(this.Database));
            set => this[nameof(this.Database)] = value;
        }

        public string UserName
        {
            get => this.Get(nameof(this.UserName));
            set => this[nameof(this.UserName)] = value;
        }

        public string Password
        {
            get => this.Get(nameof(this.Password));
            set => this[nameof(this.Password)] = value;
        }

        private string Get(string keyword)
        {
            return this.TryGetValue(keyword, out var value) ? (string)value : string.Empty;
        }
    }
}
