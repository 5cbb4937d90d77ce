/*
 * Signals that a named data source cannot perform a requested feature; the constructors pass
 * message, data source name and inner exception to DataSourceException.
 */
using System;
using System.Runtime.Serialization;

namespace QuasaRia.Core.Data.Connections.DataSources.Errors
{
    [Serializable]
    public class FeatureNotSupportedInDataSourceException : DataSourceException
    {
        public FeatureNotSupportedInDataSourceException() { }

        public FeatureNotSupportedInDataSourceException(string message, string dataSourceName) : base(message, dataSourceName) { }

        public FeatureNotSupportedInDataSourceException(string message, string dataSourceName, Exception inner) : base(message, dataSourceName, inner) { }

        /// <summary>
        /// Deserialization constructor used by the Serializable pattern; all state is restored by
        /// the base class.
        /// </summary>
        protected FeatureNotSupportedInDataSourceException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {

        }
    }
}
