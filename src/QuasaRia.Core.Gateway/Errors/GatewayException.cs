using QuasaRia.Core.Exceptions;
using System;
using System.Runtime.Serialization;

namespace QuasaRia.Core.Gateway.Errors
{
    /// <summary>
    /// A gateway service or an ERP integration answered with an error, or no integration fits.
    /// </summary>
    [Serializable]
    public class GatewayException : QuasaRiaException
    {
        public GatewayException(string message) : base(message) { }
        protected GatewayException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
