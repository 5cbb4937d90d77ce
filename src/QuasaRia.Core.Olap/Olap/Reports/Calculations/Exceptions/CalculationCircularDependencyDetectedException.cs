/*
 * Signals that calculated members depend on each other in a cycle, so no calculation order could
 * be fixed. Every constructor except the parameterless and serialization ones marks the exception
 * as a warning that is not written to the log. The member-list constructor also records the
 * members involved, and Message appends their unique names to the base text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using QuasaRia.Core.Exceptions;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using Microsoft.Extensions.Logging;

namespace QuasaRia.Core.Olap.Reports.Calculations.Exceptions
{
    [Serializable]
    public class CalculationCircularDependencyDetectedException : QuasaRiaException
    {
        private const LogLevel SeverityLevel = LogLevel.Warning;
        private const bool ShouldWriteLogMessage = false;

        /// <summary>
        /// Defaults to an empty sequence, so Message still works when no members were given,
        /// including after deserialization, which does not restore this list.
        /// </summary>
        public IEnumerable<CalculatedMember> ConflictingCalculatedMembers { get; private set; } = Enumerable.Empty<CalculatedMember>();

        /// <summary>
        /// A null member contributes a null name through ?. before the names are joined with ", ".
        /// </summary>
        public override string Message => base.Message + "\r\n" + ConflictingCalculatedMembers.Select(c => c?.UniqueName).JoinNonNullOrWhitespace(", ");

        public CalculationCircularDependencyDetectedException(IEnumerable<CalculatedMember> conflictingCalculatedMembers) : this("Please check for circular dependencies. Could not determine the calculation order as an ambiguity was detected amongst some calculations")
        {
            ExceptionSeverityLevel = SeverityLevel;
            WriteLogMessage = ShouldWriteLogMessage;
            // ToList copies the sequence, so later changes to the caller's collection do not alter
            // the reported members.
            ConflictingCalculatedMembers = conflictingCalculatedMembers.ToList();
        }

        public CalculationCircularDependencyDetectedException() { }

        public CalculationCircularDependencyDetectedException(string message) : base(message)
        {
            ExceptionSeverityLevel = SeverityLevel;
            WriteLogMessage = ShouldWriteLogMessage;
        }
        public CalculationCircularDependencyDetectedException(string message, System.Exception inner) : base(message, inner)
        {
            ExceptionSeverityLevel = SeverityLevel;
            WriteLogMessage = ShouldWriteLogMessage;
        }
        protected CalculationCircularDependencyDetectedException(SerializationInfo info, StreamingContext context) : base(info, context)
        { }
    }
}
