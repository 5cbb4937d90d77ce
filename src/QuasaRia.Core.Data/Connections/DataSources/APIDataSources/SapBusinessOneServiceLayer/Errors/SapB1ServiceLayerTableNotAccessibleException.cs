/*
 * Exception type for a SAP Business One Service Layer table that cannot be accessed. Through
 * DataSourceException it carries a message and the data source name, with an optional inner
 * exception.
 */
using System;
using System.Runtime.Serialization;

namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.SapBusinessOneServiceLayer.Errors
{
    [Serializable]
    public class SapB1ServiceLayerTableNotAccessibleException : DataSourceException
    {
        public SapB1ServiceLayerTableNotAccessibleException()
        {
        }

        public SapB1ServiceLayerTableNotAccessibleException(string message, string dataSourceName) : base(message, dataSourceName)
        {
        }

        public SapB1ServiceLayerTableNotAccessibleException(string message, string dataSourceName, Exception inner) : base(message, dataSourceName, inner)
        {
        }

        /// <summary>
        /// Restores only what DataSourceException serialized, since this type adds no fields.
        /// </summary>
        protected SapB1ServiceLayerTableNotAccessibleException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
