/*
 * Exception subtype for a query the API declines because it would process too many records.
 */
namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex.Errors
{
    using System;
    using System.Runtime.Serialization;
    using QuasaRia.Core.Web;

    [Serializable]
    public class PritenexTooManyRecordsRequestedException : PritenexApiErrorException
    {
        private const string ErrorDescription = "The query has been declined by the Pritenex API because it would process more records than the environment allows.";

        /// <summary>
        /// Callers supply no message; the fixed ErrorDescription text always becomes the exception
        /// message.
        /// </summary>
        public PritenexTooManyRecordsRequestedException(
            string dataSourceName,
            HttpRequestResponse requestResponse) 
            : base(ErrorDescription, dataSourceName, requestResponse)
        {}

        protected PritenexTooManyRecordsRequestedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
