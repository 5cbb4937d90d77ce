/*
 * Base type for planning failures that adds only constructors. The severity overload assigns
 * ExceptionSeverityLevel after the base call, which replaces the inherited Error default.
 */
using System;
using System.Runtime.Serialization;

namespace QuasaRia.Core.Exceptions
{
    [Serializable]
    public class PlanningException : QuasaRiaException
    {
        /// <summary>
        /// The message is left to Exception's default.
        /// </summary>
        public PlanningException() { }
        public PlanningException(string message) : base(message) { }
        public PlanningException(string message, Microsoft.Extensions.Logging.LogLevel severity) : base(message) { ExceptionSeverityLevel = severity; }
        public PlanningException(string message, Exception inner) : base(message, inner) { }
        protected PlanningException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
