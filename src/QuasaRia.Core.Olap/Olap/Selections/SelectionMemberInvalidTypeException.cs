/*
 * Signals that a member placed in a selection has an unsuitable type and carries that member for
 * the handler. Every constructor sets the severity to Warning and turns message logging off, so
 * these exceptions are not written to the log by the base class; the two constants mirror those
 * values.
 */
using System;
using System.Runtime.Serialization;
using QuasaRia.Core.Exceptions;
using Microsoft.Extensions.Logging;
using QuasaRia.Core.Olap.Elements.Members;

namespace QuasaRia.Core.Olap.Selections
{
    [Serializable]
    public class SelectionMemberInvalidTypeException : QuasaRiaException
    {
        public const LogLevel SeverityLevel = LogLevel.Warning;
        private const bool ShouldWriteLogMessage = false;

        #region Properties
        /// <summary>
        /// Set only by the two-argument constructor; null after the parameterless or serialization
        /// constructor.
        /// </summary>
        public Member Member { get; private set; }
        #endregion

        public SelectionMemberInvalidTypeException()
        {
            ExceptionSeverityLevel = LogLevel.Warning;
            WriteLogMessage = false;
        }

        public SelectionMemberInvalidTypeException( string message, Member selectionMember ) : base( message )
        {
            Member = selectionMember;
            ExceptionSeverityLevel = LogLevel.Warning;
            WriteLogMessage = false;
        }

        #region Serialization

        /// <summary>
        /// Deserialization constructor; Member is not restored by it, only the severity and logging
        /// flags are reset.
        /// </summary>
        protected SelectionMemberInvalidTypeException( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
            ExceptionSeverityLevel = LogLevel.Warning;
            WriteLogMessage = false;
        }

        #endregion
    }
}
