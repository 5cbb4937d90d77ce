/*
 * Raised when the API cancels a report query for taking too long; it is logged at Warning severity
 * rather than as a hard error.
 */
namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex.Errors
{
    using Microsoft.Extensions.Logging;
    using System;
    using System.Runtime.Serialization;
    using QuasaRia.Core.Web;

    [Serializable]
    public class PritenexApiTooLargeQueryException : PritenexApiErrorException
    {
        private const LogLevel SeverityLevel = LogLevel.Warning;
        /// <summary>
        /// The {0} placeholder is filled with the data source's Name, so a source named "Sales"
        /// gives "The connection 'Sales' cancelled…".
        /// </summary>
        private const string ErrorDescription = 
            "The connection '{0}' cancelled the query for this report because it was taking too long. Try making the filters more restrictive, or removing any columns you don't need.";
        
        public PritenexApiTooLargeQueryException(
            IDataSource dataSource, 
            HttpRequestResponse requestResponse) 
            : base(
                string.Format(ErrorDescription, dataSource.Name), 
                dataSource.Name, 
                requestResponse)
        {
            ExceptionSeverityLevel = SeverityLevel;
        }

        protected PritenexApiTooLargeQueryException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Set again here because deserialization runs this constructor instead of the public
            // one.
            ExceptionSeverityLevel = SeverityLevel;
        }
    }
}
