/*
 * Exception subtype for rejected credentials; it passes the caller's message, source name and a
 * required response to PritenexApiErrorException and adds nothing, so catch clauses can tell it
 * apart by type.
 */
namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex.Errors
{
    using System;
    using System.Runtime.Serialization;
    using QuasaRia.Core.Web;

    [Serializable]
    public class PritenexInvalidCredentialsException : PritenexApiErrorException
    {
        public PritenexInvalidCredentialsException(
            string message,
            string dataSourceName,
            HttpRequestResponse requestResponse) 
            : base(message, dataSourceName, requestResponse)
        {
        }

        protected PritenexInvalidCredentialsException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
