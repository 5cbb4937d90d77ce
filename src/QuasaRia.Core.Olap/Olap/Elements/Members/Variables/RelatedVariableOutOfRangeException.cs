/*
 * Exception that carries the member affected when a related variable is out of range. It has
 * warning severity and is set not to write a log message.
 */
using System;
using System.Runtime.Serialization;
using QuasaRia.Core.Exceptions;
using Microsoft.Extensions.Logging;

namespace QuasaRia.Core.Olap.Elements.Members.Variables
{
    [Serializable]
    public class RelatedVariableOutOfRangeException : QuasaRiaException
    {
        public const LogLevel SeverityLevel = LogLevel.Warning;

        private const bool ShouldWriteLogMessage = false;

        /// <summary>
        /// Set only by the two-argument constructor; the parameterless and serialization
        /// constructors leave it null.
        /// </summary>
        public Member Member { get; private set; }

        public RelatedVariableOutOfRangeException()
        {
            ExceptionSeverityLevel = SeverityLevel;

            WriteLogMessage = ShouldWriteLogMessage;
        }

        public RelatedVariableOutOfRangeException(string message, Member affectedMember) : base(message)
        {
            Member = affectedMember;
            ExceptionSeverityLevel = SeverityLevel;

            WriteLogMessage = ShouldWriteLogMessage;
        }

        /// <summary>
        /// Severity and the logging flag are set again after deserialization, as in the other
        /// constructors.
        /// </summary>
        protected RelatedVariableOutOfRangeException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            ExceptionSeverityLevel = SeverityLevel;

            WriteLogMessage = ShouldWriteLogMessage;
        }
    }
}
