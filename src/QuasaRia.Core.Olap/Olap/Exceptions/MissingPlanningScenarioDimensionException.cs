using QuasaRia.Core.Exceptions;
using Microsoft.Extensions.Logging;
using System;
using System.Runtime.Serialization;

namespace QuasaRia.Core.Olap.Exceptions
{
    /// <summary>
    /// Should be thrown when planning is enabled, but the Scenario dimension is not in the report
    /// </summary>
    [Serializable]
    public class MissingPlanningScenarioDimensionException : QuasaRiaException
    {
        /// <summary>
        /// The default severity level of logging exceptions of this type. Used by <see cref="QuasaRiaException"/>
        /// </summary>
        private const LogLevel SeverityLevel = LogLevel.Warning;
        /// <summary>
        /// The parameterless constructor chains to the message constructor, which applies these
        /// settings.
        /// </summary>
        private const bool ShouldWriteLogMessage = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="MissingPlanningScenarioDimensionException"/> class.
        /// </summary>
        public MissingPlanningScenarioDimensionException() : this("When planning is enabled, the Scenario dimension must either be in the rows or columns of the report, or its filter must specify a single scenario.")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MissingPlanningScenarioDimensionException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public MissingPlanningScenarioDimensionException(string message) : base(message)
        {
            // Warning level, and no log message is written for this exception.
            ExceptionSeverityLevel = SeverityLevel;
            WriteLogMessage = ShouldWriteLogMessage;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MissingPlanningScenarioDimensionException"/> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="inner">The exception that is the cause of the current exception, or a null reference (Nothing in Visual Basic) if no inner exception is specified.</param>
        public MissingPlanningScenarioDimensionException(string message, Exception inner)
            : base(message, inner)
        {
            ExceptionSeverityLevel = SeverityLevel;
            WriteLogMessage = ShouldWriteLogMessage;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MissingPlanningScenarioDimensionException"/> class.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The streaming context.</param>
        protected MissingPlanningScenarioDimensionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
