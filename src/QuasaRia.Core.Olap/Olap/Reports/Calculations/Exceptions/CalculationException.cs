/*
 * Exception types for calculation failures, all derived from QuasaRiaException. Every constructor
 * that takes a message sets ExceptionSeverityLevel to Error. CalculationException and its subclass
 * turn WriteLogMessage on. CalculationNotOnGridException turns it off and adds the unique names of
 * the offending calculated members to its message.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Exceptions;
using QuasaRia.Core.Extensions;
using Microsoft.Extensions.Logging;
using System.Linq;

namespace QuasaRia.Core.Olap.Reports.Calculations.Exceptions
{
    [Serializable]
    public class CalculationException : QuasaRiaException
    {
        /// <summary>
        /// These two values are applied by every constructor of CalculationException except the
        /// serialization one. CalculationMemberNotFoundException inherits them through its base
        /// calls.
        /// </summary>
        const LogLevel SeverityLevel = LogLevel.Error;
        const bool ShouldWriteLogMessage = true;
        
        public CalculationException()
        {
            ExceptionSeverityLevel = SeverityLevel;
            WriteLogMessage = ShouldWriteLogMessage;
        }

        public CalculationException(string message) : base(message)
        {
            ExceptionSeverityLevel = SeverityLevel;
            WriteLogMessage = ShouldWriteLogMessage;
        }

        public CalculationException(string message, Exception inner) : base(message, inner)
        {
            ExceptionSeverityLevel = SeverityLevel;
            WriteLogMessage = ShouldWriteLogMessage;
        }

        protected CalculationException(SerializationInfo info, StreamingContext context) : base(info, context)
        { }


    }

    [Serializable]
    public class CalculationNotOnGridException : QuasaRiaException
    {
        const LogLevel SeverityLevel = LogLevel.Error;
        const bool ShouldWriteLogMessage = false;

        public override string Message
        {
            get
            {
                // Adds a CRLF and then the unique names of CalculatedMembersNotOnGrid, joined with
                // ", ". A null entry becomes a null name through ?. before the join.
                return base.Message + "\r\n" + StringExtensions.JoinNonNullOrWhitespace(CalculatedMembersNotOnGrid.Select(c => c?.UniqueName),", ");
            }
        }
        /// <summary>
        /// Chains to the message constructor with a fixed explanation. It then copies the members
        /// into a new list, so later changes to the caller's sequence cannot change Message.
        /// </summary>
        public CalculationNotOnGridException(IEnumerable<CalculatedMember> calculatedMembersNotOnGrid) : this("Where a calculation is specified in a filter, the dimension to which it belongs must also be on the grid")
        {
            ExceptionSeverityLevel = SeverityLevel;
            WriteLogMessage = ShouldWriteLogMessage;
            CalculatedMembersNotOnGrid = new List<CalculatedMember>(calculatedMembersNotOnGrid);
        }

        /// <summary>
        /// Starts empty so that Message still works for instances built by the other constructors.
        /// </summary>
        public IEnumerable<CalculatedMember> CalculatedMembersNotOnGrid { get; private set; } = Enumerable.Empty<CalculatedMember>();
        /// <summary>
        /// Unlike the other non-serialization constructors, this one does not set
        /// ExceptionSeverityLevel or WriteLogMessage.
        /// </summary>
        public CalculationNotOnGridException()
        {
        }

        public CalculationNotOnGridException(string message) : base(message)
        {
            ExceptionSeverityLevel = SeverityLevel;
            WriteLogMessage = ShouldWriteLogMessage;
        }

        public CalculationNotOnGridException(string message, Exception inner) : base(message, inner)
        {
            ExceptionSeverityLevel = SeverityLevel;
            WriteLogMessage = ShouldWriteLogMessage;
        }

        protected CalculationNotOnGridException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Adds no state of its own. Its message constructors get Error severity and logging from
    /// CalculationException.
    /// </summary>
    [Serializable]
    public class CalculationMemberNotFoundException : CalculationException
    {
        public CalculationMemberNotFoundException()
        { }

        public CalculationMemberNotFoundException(string message) : base(message)
        { }

        public CalculationMemberNotFoundException(string message, Exception inner) : base(message, inner)
        { }

        protected CalculationMemberNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        { }


    }

}
