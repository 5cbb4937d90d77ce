using QuasaRia.Core.Exceptions;
using Microsoft.Extensions.Logging;
using System;
using System.Runtime.Serialization;

namespace QuasaRia.Core.Olap.Exceptions
{
    /// <summary>
    /// An exception to indicate the starting revision of a report is less than the min revision
    /// of the database the last time the starting revision was refreshed
    /// </summary>
    [Serializable]
    public class ReportNeedsUpdateException : QuasaRiaException
    {
        /// <summary>
        /// The default severity level of logging exceptions of this type. Used by <see cref="QuasaRiaException"/>
        /// </summary>
        private const LogLevel SeverityLevel = LogLevel.Warning;
        /// <summary>
        /// The parameterless constructor does not apply these constants, so it keeps whatever
        /// QuasaRiaException sets by default.
        /// </summary>
        private const bool ShouldWriteLogMessage = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportNeedsUpdateException" /> class.
        /// </summary>
        public ReportNeedsUpdateException()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportNeedsUpdateException" /> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public ReportNeedsUpdateException(string message)
            : base(message)
        {
            // Only the constructors that take a message apply the Warning level and turn off log
            // writing.
            ExceptionSeverityLevel = SeverityLevel;
            WriteLogMessage = ShouldWriteLogMessage;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportNeedsUpdateException" /> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="inner">The exception that is the cause of the current exception, or a null reference (Nothing in Visual Basic) if no inner exception is specified.</param>
        public ReportNeedsUpdateException(string message, Exception inner)
            : base(message, inner)
        {
            ExceptionSeverityLevel = SeverityLevel;
            WriteLogMessage = ShouldWriteLogMessage;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportNeedsUpdateException" /> class.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo" /> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The streaming context.</param>
        protected ReportNeedsUpdateException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
