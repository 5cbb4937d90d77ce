/*
 * Exception subtype for an account that lacks read permission on the data a query needs. It
 * forwards the caller's message and a required response to the base class and differs from it only
 * by type.
 */
namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex.Errors
{
    using System;
    using System.Runtime.Serialization;
    using QuasaRia.Core.Web;

    [Serializable]
    public class PritenexReadPermissionException : PritenexApiErrorException
    {
        private const string ErrorDescription = "The account being used to query Pritenex does not have permission to read the required data.";

        public PritenexReadPermissionException(
            string message, 
            string dataSourceName,
            HttpRequestResponse requestResponse) 
            : base(message, dataSourceName, requestResponse)
        {
        }

        protected PritenexReadPermissionException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
