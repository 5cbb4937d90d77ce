/*
 * Exception type for an invalid SAP Business One Service Layer query. It carries a message and a
 * data source name through DataSourceException, and it also keeps the query text so that it
 * appears in ToString output.
 */
using System;
using System.Runtime.Serialization;

namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.SapBusinessOneServiceLayer.Errors
{
    [Serializable]
    public class SapB1ServiceLayerInvalidQueryException : DataSourceException
    {
        /// <summary>
        /// No constructor sets this, so callers assign it after creating the exception. The
        /// serialization constructor does not restore it either.
        /// </summary>
        public string Query
            { get; set; }

        public SapB1ServiceLayerInvalidQueryException()
        {
        }

        public SapB1ServiceLayerInvalidQueryException(string message, string dataSourceName) : base(message, dataSourceName)
        {
        }

        public SapB1ServiceLayerInvalidQueryException(string message, string dataSourceName, Exception inner) : base(message, dataSourceName, inner)
        {
        }

        protected SapB1ServiceLayerInvalidQueryException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public override string ToString()
        {
            string result = base.ToString();
            // The base text is followed by a line with "Query:" and then the query on the next
            // line. A null Query leaves the last line empty.
            result += Environment.NewLine + "Query:" + Environment.NewLine + Query;
            return result;
        }
    }
}
