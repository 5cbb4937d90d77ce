/*
 * Reports that a calculated member depends on measures that are not available, and keeps the
 * member and a copy of the missing measures. The message is composed before the base constructor
 * runs. It ends by naming the calculated member's dimension as the filter through which the
 * measures can be added. Every constructor sets Warning severity and turns off log writing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using QuasaRia.Core.Exceptions;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Elements.Members.Data;
using Microsoft.Extensions.Logging;

namespace QuasaRia.Core.Engine.Calculations
{
    [Serializable]
    public class RequiredMeasuresNotAvailableException : QuasaRiaException
    {
        private const LogLevel SeverityLevel = LogLevel.Warning;
        private const bool ShouldWriteLogMessage = false;

        /// <summary>
        /// CalculatedMember stays null, and UnavailableMeasures keeps its empty initialiser.
        /// </summary>
        public RequiredMeasuresNotAvailableException()
        {
            ExceptionSeverityLevel = SeverityLevel;
            WriteLogMessage = ShouldWriteLogMessage;
        }

        public RequiredMeasuresNotAvailableException
        (
            CalculatedMember calcMember,
            IEnumerable<MeasureMember> unavailableMeasures)
            : base(CreateMessage(calcMember, unavailableMeasures))
        {
            CalculatedMember = calcMember;
            // Copied after CreateMessage has already enumerated unavailableMeasures in the base
            // call.
            UnavailableMeasures = new List<MeasureMember>(unavailableMeasures);
            ExceptionSeverityLevel = SeverityLevel;
            WriteLogMessage = ShouldWriteLogMessage;
        }

        protected RequiredMeasuresNotAvailableException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            ExceptionSeverityLevel = SeverityLevel;
            WriteLogMessage = ShouldWriteLogMessage;
        }

        public CalculatedMember CalculatedMember { get; private set; }

        /// <summary>
        ///     Gets the measures which are required for the calculation but are not available.
        /// </summary>
        public IEnumerable<MeasureMember> UnavailableMeasures { get; private set; } = Enumerable.Empty<MeasureMember>();

        private static string CreateMessage
        (
            CalculatedMember calculatedMember,
            IEnumerable<MeasureMember> unavailableMeasures)
        {
            // Unlike the dimension message, an empty caption gets no special handling. Such a
            // measure appears as two spaces followed by its stripped unique name in parentheses.
            var message = "The calculation " + NameUtils.RemoveSquareBrackets(calculatedMember.UniqueName) +
                          " cannot be run because it depends on the following measures which are not available:" +
                          System.Environment.NewLine +
                          unavailableMeasures.Select(d => d.Caption + "  (" + NameUtils.RemoveSquareBrackets(d.UniqueName) + ")")
                              .JoinNonNullOrWhitespace(", ");
            // Reads calculatedMember.Dimension.Name, so both the member and its Dimension must be
            // non-null when the exception is constructed.
            message = message + System.Environment.NewLine +
                      "You can either edit the calculation to remove the dependencies or add the required measures to the report via the " +
                      calculatedMember.Dimension.Name + " filter.";
            return message;
        }
    }
}
