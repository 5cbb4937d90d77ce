/*
 * Exception subtype raised when the API requires multi-factor authentication. It adds no members
 * of its own, so handlers can single it out by type while still getting the HTTP response from the
 * base class.
 */
namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex.Errors
{
    using System;
    using System.Runtime.Serialization;
    using QuasaRia.Core.Web;

    [Serializable]
    public class PritenexMultiFactorAuthenticationRequiredException : PritenexApiErrorException
    {
        private const string ErrorDescription = "The query has been declined by the Pritenex API because it would process more records than the environment allows.";

        /// <summary>
        /// The exception message is whatever the caller passes in; the response is required here,
        /// unlike in the base constructor.
        /// </summary>
        public PritenexMultiFactorAuthenticationRequiredException(
            string message, 
            string dataSourceName,
            HttpRequestResponse requestResponse)
            : base(message, dataSourceName, requestResponse)
        { }

        protected PritenexMultiFactorAuthenticationRequiredException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
