/*
 * Reports that dimensions needed by a calculation, or by the report as a whole, are unavailable.
 * One constructor names the calculated member and produces a calculation-specific message. Another
 * takes only the dimensions and produces a report-level message that points at calculations, their
 * conditions and hierarchy. Every constructor, including the deserialisation one, turns off log
 * writing and sets the severity to Warning from the two constants at the top.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using QuasaRia.Core.Exceptions;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using Microsoft.Extensions.Logging;

namespace QuasaRia.Core.Engine.Calculations
{
    [Serializable]
    public class RequiredDimensionsNotAvailableException : QuasaRiaException
    {
        private const bool ShouldWriteLogMessage = false;
        /// <summary>
        /// Applied through ExceptionSeverityLevel in each of the four constructors.
        /// </summary>
        private const LogLevel SeverityLevel = LogLevel.Warning;

        public RequiredDimensionsNotAvailableException
        (
            CalculatedMember calcMember,
            IEnumerable<Dimension> unavailableDimensions)
            : base(CreateMessage(calcMember, unavailableDimensions))
        {
            CalculatedMember = calcMember;
            // Copies the sequence after CreateMessage has already enumerated it in the base call,
            // so the sequence is evaluated twice.
            UnavailableDimensions = new List<Dimension>(unavailableDimensions);
            WriteLogMessage = ShouldWriteLogMessage;
            ExceptionSeverityLevel = SeverityLevel;
        }

        public RequiredDimensionsNotAvailableException
        (
            IEnumerable<Dimension> unavailableDimensions) : base(CreateMessage(unavailableDimensions))
        {
            // AsEnumerable only changes the static type of the copied list. CalculatedMember stays
            // null on this path, so code catching this exception cannot assume it is set.
            UnavailableDimensions = new List<Dimension>(unavailableDimensions).AsEnumerable();
            WriteLogMessage = ShouldWriteLogMessage;
            ExceptionSeverityLevel = SeverityLevel;
        }

        /// <summary>
        /// UnavailableDimensions has no initialiser, so it is null here and after deserialisation,
        /// unlike the empty-sequence defaults in the calculation and measure exceptions.
        /// </summary>
        public RequiredDimensionsNotAvailableException()
        {
            WriteLogMessage = ShouldWriteLogMessage;
            ExceptionSeverityLevel = SeverityLevel;
        }

        protected RequiredDimensionsNotAvailableException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            WriteLogMessage = ShouldWriteLogMessage;
            ExceptionSeverityLevel = SeverityLevel;
        }

        public IEnumerable<Dimension> UnavailableDimensions { get; private set; }

        public CalculatedMember CalculatedMember { get; private set; }

        private static string CreateMessage
        (
            CalculatedMember calculatedMember,
            IEnumerable<Dimension> unavailableDimensions)
        {
            // A dimension with a null or empty caption is listed by its bracket-stripped unique
            // name alone. Otherwise it is listed as the caption, two spaces, then the stripped
            // unique name in parentheses. Entries are separated by a comma and space.
            return "The calculation " + NameUtils.RemoveSquareBrackets(calculatedMember.UniqueName) +
                   " cannot be run because it depends on the following dimensions which are not available:" +
                   System.Environment.NewLine +
                   string.Join(", ",
                       unavailableDimensions.Select(d =>
                               string.IsNullOrEmpty(d.Caption)
                                   ? NameUtils.RemoveSquareBrackets(d.UniqueName)
                                   : d.Caption + "  (" + NameUtils.RemoveSquareBrackets(d.UniqueName) + ")")
                           .JoinNonNullOrWhitespace(", "))
                   + System.Environment.NewLine +
                   "You can either edit the calculation to remove the dependencies or add the required dimensions to the report via the Rows and Columns dialog.";
        }

        private static string CreateMessage(IEnumerable<Dimension> unavailableDimensions)
        {
            // Uses the same entry format as the overload above, but the text refers to the report
            // and ends with a different hint, since no calculated member is known.
            return "The report cannot be run because it depends on the following dimensions which are not available:" +
                   System.Environment.NewLine +
                   string.Join(", ",
                       unavailableDimensions.Select(d =>
                               string.IsNullOrEmpty(d.Caption)
                                   ? NameUtils.RemoveSquareBrackets(d.UniqueName)
                                   : d.Caption + "  (" + NameUtils.RemoveSquareBrackets(d.UniqueName) + ")")
                           .JoinNonNullOrWhitespace(", "))
                   + System.Environment.NewLine +
                   "Check the calculations in the report, including their conditions and any hierarchy.";
        }
    }
}
