/*
 * Base exception for errors the API returns. It keeps the HTTP request/response that produced the
 * error and appends it to the string form, so logs show the exchange that failed.
 */
namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex.Errors
{
    using System;
    using System.Runtime.Serialization;
    using System.Text;

    using QuasaRia.Core.Web;

    [Serializable]
    public class PritenexApiErrorException : PritenexException
    {
        /// <summary>
        /// Only the public constructor assigns this; after deserialization it is null, because the
        /// serialization constructor does not restore it.
        /// </summary>
        public HttpRequestResponse? HttpRequestResponse { get; private set; }
        
        public PritenexApiErrorException(
            string message, 
            string dataSourceName,
            HttpRequestResponse? requestResponse) 
            : base(message, dataSourceName)
        {
            HttpRequestResponse = requestResponse;
        }

        protected PritenexApiErrorException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        public override string ToString()
        {
            var builder = new StringBuilder(base.ToString());

            // A null response leaves the base text unchanged; otherwise the response text follows
            // on its own line.
            if (HttpRequestResponse is not null)
            {
                builder.AppendLine();
                builder.AppendLine(HttpRequestResponse.ToString());
            }

            return builder.ToString();
        }
    }
}
