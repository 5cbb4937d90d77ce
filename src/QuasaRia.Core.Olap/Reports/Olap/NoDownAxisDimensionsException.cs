/*
 * Declares a serializable exception type for the no-down-axis-dimensions case, carrying an
 * optional message and inner exception.
 */
using System;

namespace QuasaRia.Core.Reports.Olap
{
    [Serializable]
    public class NoDownAxisDimensionsException : Exception
    {
        public NoDownAxisDimensionsException() { }
        public NoDownAxisDimensionsException(string message) : base(message) { }
        public NoDownAxisDimensionsException(string message, Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// Rebuilds the exception from serialized data; it only forwards to the base constructor,
        /// since this type adds no fields of its own.
        /// </summary>
        protected NoDownAxisDimensionsException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
