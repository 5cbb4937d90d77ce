/*
 * Serializable exception with the usual four constructors, each passing its arguments unchanged to
 * the Exception base; it adds no state or behaviour of its own.
 */
using System;
using System.Runtime.Serialization;

namespace QuasaRia.Core.ERP.Epicor.Hierarchies
{
    [Serializable]
    class RequiredDimensionNotFoundException : Exception
    {
        public RequiredDimensionNotFoundException() : base()
        {
        }

        public RequiredDimensionNotFoundException(string message) : base(message)
        {
        }

        public RequiredDimensionNotFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected RequiredDimensionNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
