using QuasaRia.Core.Exceptions;
using QuasaRia.Core.Validation;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace QuasaRia.Core.Olap.Exceptions
{
    /// <summary>
    /// An exception used when validating a report prior to running it
    /// </summary>
    [Serializable]
    public class BeforeReportRunValidationException : QuasaRiaException
    {
        /// <summary>
        /// The default severity level of logging exceptions of this type. Used by <see cref="QuasaRiaException"/>
        /// </summary>
        private const LogLevel SeverityLevel = LogLevel.Warning;
        /// <summary>
        /// Every constructor except the serialization one sets these values, so instances log at
        /// Warning and never write a log message.
        /// </summary>
        private const bool ShouldWriteLogMessage = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="BeforeReportRunValidationException" /> class.
        /// </summary>
        public BeforeReportRunValidationException() : base()
        {
            // Repeated in each constructor because the serialization constructor does not run
            // these lines.
            ExceptionSeverityLevel = SeverityLevel;
            WriteLogMessage = ShouldWriteLogMessage;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BeforeReportRunValidationException" /> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public BeforeReportRunValidationException(string message) : base(message)
        {
            // The constructor taking validation messages chains here, so it gets these settings
            // too.
            ExceptionSeverityLevel = SeverityLevel;
            WriteLogMessage = ShouldWriteLogMessage;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BeforeReportRunValidationException" /> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="inner">The exception that is the cause of the current exception, or a null reference (Nothing in Visual Basic) if no inner exception is specified.</param>
        public BeforeReportRunValidationException(string message, Exception inner)
            : base(message, inner)
        {
            ExceptionSeverityLevel = SeverityLevel;
            WriteLogMessage = ShouldWriteLogMessage;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BeforeReportRunValidationException" /> class.
        /// </summary>
        /// <param name="validationMessages">The validation messages.</param>
        public BeforeReportRunValidationException(IEnumerable<ValidationMessage> validationMessages) : this("These problems are preventing the report from running: " + string.Join(Environment.NewLine, validationMessages.Select(v => v.Message)))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BeforeReportRunValidationException" /> class.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo" /> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The streaming context.</param>
        protected BeforeReportRunValidationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
