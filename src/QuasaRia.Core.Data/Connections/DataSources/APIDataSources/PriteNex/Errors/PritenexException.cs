/*
 * Root of the Pritenex exception types. It derives from DataSourceException and forwards the
 * message, data source name and optional inner exception unchanged; the protected constructor
 * supports serialization of its subclasses.
 */
namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex.Errors
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class PritenexException : DataSourceException
    {
        public PritenexException(string message, string dataSourceName)
            : base(message, dataSourceName)
        { }

        public PritenexException(string message, string dataSourceName, Exception inner)
            : base(message, dataSourceName, inner)
        { }

        protected PritenexException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
