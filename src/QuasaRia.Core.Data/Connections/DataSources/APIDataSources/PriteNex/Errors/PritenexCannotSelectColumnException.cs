/*
 * Exception subtype for a column the API refuses to select. It adds no members and passes message,
 * source name and the optional response straight to PritenexApiErrorException, so it differs only
 * by type in catch clauses.
 */
namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex.Errors
{
    using System;
    using System.Runtime.Serialization;
    using QuasaRia.Core.Web;

    [Serializable]
    public class PritenexCannotSelectColumnException : PritenexApiErrorException
    {
        public PritenexCannotSelectColumnException(
            string message, 
            string dataSourceName,
            HttpRequestResponse? requestResponse)
            : base(message, dataSourceName, requestResponse)
        {}

        protected PritenexCannotSelectColumnException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
