/*
 * Signals a failed login to a named data source; each constructor forwards its message, data
 * source name and inner exception to DataSourceException.
 */
using System;
using System.Runtime.Serialization;

namespace QuasaRia.Core.Data.Connections.DataSources.Errors
{
    [Serializable]
    public class DataSourceLoginFailedException : DataSourceException
    {
        public DataSourceLoginFailedException() { }

        public DataSourceLoginFailedException(string message, string dataSourceName) : base(message, dataSourceName) { }

        public DataSourceLoginFailedException(string message, string dataSourceName, Exception inner) : base(message, dataSourceName, inner) { }

        /// <summary>
        /// Deserialization constructor for the Serializable pattern; it restores state through the
        /// base class.
        /// </summary>
        protected DataSourceLoginFailedException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {

        }

    }
}
