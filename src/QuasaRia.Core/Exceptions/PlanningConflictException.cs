/*
 * Planning error for a submission that clashes with earlier submissions made with more dimensions.
 * The parameterless constructor supplies a fixed explanatory message and lowers the severity to
 * Warning. The other constructors keep the inherited Error default unless a severity is passed.
 */
using System;
using System.Runtime.Serialization;

namespace QuasaRia.Core.Exceptions
{
    [Serializable]
    public class PlanningConflictException : PlanningException
    {

        private const string DefaultMessage = "Planning submission would have updated values which were previously submitted with additional dimensions - less consolidated.\r\nTo resolve this, either clear the existing submissions for this scenario and submit again, or re-submit with the same dimensions as the original submissions.";

        public PlanningConflictException() : base(DefaultMessage, Microsoft.Extensions.Logging.LogLevel.Warning) { }
        public PlanningConflictException(string message) : base(message) { }
        /// <summary>
        /// The severity is assigned after the base call, so it overrides the Error initializer.
        /// </summary>
        public PlanningConflictException(string message, Microsoft.Extensions.Logging.LogLevel severity) : base(message) { ExceptionSeverityLevel = severity; }
        public PlanningConflictException(string message, Exception inner) : base(message, inner) { }
        protected PlanningConflictException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
