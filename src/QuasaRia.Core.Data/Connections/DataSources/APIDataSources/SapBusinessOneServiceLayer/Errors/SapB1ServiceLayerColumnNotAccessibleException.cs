/*
 * Exception type for a SAP Business One Service Layer column that cannot be accessed. Through
 * DataSourceException it carries a message and the name of the data source, with an optional inner
 * exception.
 */
using System;
using System.Runtime.Serialization;

namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.SapBusinessOneServiceLayer.Errors
{
    [Serializable]
    public class SapB1ServiceLayerColumnNotAccessibleException : DataSourceException
    {
        public SapB1ServiceLayerColumnNotAccessibleException()
        {
        }

        public SapB1ServiceLayerColumnNotAccessibleException(string message, string dataSourceName) : base(message, dataSourceName)
        {
        }

        public SapB1ServiceLayerColumnNotAccessibleException(string message, string dataSourceName, Exception inner) : base(message, dataSourceName, inner)
        {
        }

        /// <summary>
        /// Restores only what DataSourceException serialized, since this type adds no state of its
        /// own.
        /// </summary>
        protected SapB1ServiceLayerColumnNotAccessibleException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
