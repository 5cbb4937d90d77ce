/*
 * Reports that a calculated member cannot run because other calculated members it depends on are
 * unavailable, and keeps both the member and the missing ones on the exception. The message is
 * built by a static helper before the base constructor runs, from the captions and unique names.
 * Every constructor turns off log writing through the same constant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using QuasaRia.Core.Exceptions;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Calculations;

namespace QuasaRia.Core.Engine.Calculations
{
    [Serializable]
    public class RequiredCalculationsNotAvailableException : QuasaRiaException
    {
        private const bool ShouldWriteLogMessage = false;

        /// <summary>
        /// Leaves CalculatedMember null, and UnavailableCalculatedMembers keeps the empty sequence
        /// from its initialiser.
        /// </summary>
        public RequiredCalculationsNotAvailableException()
        {
            WriteLogMessage = ShouldWriteLogMessage;
        }

        public RequiredCalculationsNotAvailableException
        (
            CalculatedMember calcMember,
            IEnumerable<CalculatedMember> unavailableCalcs)
            : base(CreateMessage(calcMember, unavailableCalcs))
        {
            CalculatedMember = calcMember;
            // unavailableCalcs is enumerated twice, once by CreateMessage in the base call and
            // once for this copy, so a lazy sequence is evaluated twice.
            UnavailableCalculatedMembers = new List<CalculatedMember>(unavailableCalcs);
            WriteLogMessage = ShouldWriteLogMessage;
        }

        /// <summary>
        /// Only the logging flag is set here, so both properties keep their defaults after
        /// deserialisation.
        /// </summary>
        protected RequiredCalculationsNotAvailableException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            WriteLogMessage = ShouldWriteLogMessage;
        }

        public CalculatedMember CalculatedMember { get; private set; }

        /// <summary>
        ///     Gets the calculations which are required for the calculation but are not available.
        /// </summary>
        public IEnumerable<CalculatedMember> UnavailableCalculatedMembers { get; private set; } = Enumerable
            .Empty<CalculatedMember>();

        private static string CreateMessage
        (
            CalculatedMember calculatedMember,
            IEnumerable<CalculatedMember> unavailableCalculatedMembers)
        {
            // Each missing calculation appears as its caption, two spaces, then its unique name in
            // parentheses after RemoveSquareBrackets. calculatedMember must not be null, or this
            // dereference throws.
            return "The calculation " + NameUtils.RemoveSquareBrackets(calculatedMember.UniqueName) +
                   " cannot be run because it depends on the following calculations which are not available:" +
                   System.Environment.NewLine +
                   string.Join(", ",
                       unavailableCalculatedMembers.Select(d => d.Caption + "  (" + NameUtils.RemoveSquareBrackets(d.UniqueName) + ")")
                           .JoinNonNullOrWhitespace(", "))
                   + System.Environment.NewLine +
                   "You can either edit the calculation to remove the dependencies or add the required calculations to the report via the corresponding filters.";
        }
    }
}
