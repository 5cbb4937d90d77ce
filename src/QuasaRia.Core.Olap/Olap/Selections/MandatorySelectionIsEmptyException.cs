namespace QuasaRia.Core.Olap.Selections
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using QuasaRia.Core.Contracts;
    using QuasaRia.Core.Exceptions;
    using Microsoft.Extensions.Logging;

    /// <summary>
    /// Represents an exception that is thrown when a dimension filter is empty.
    /// </summary>
    [Serializable]
    public class MandatorySelectionIsEmptyException : QuasaRiaException
    {
        /// <summary>
        /// Information level because an empty mandatory filter is a user condition, not a fault.
        /// </summary>
        private const LogLevel SeverityLevel = LogLevel.Information;

        /// <summary>
        /// We don't want anyone else logging us, so don't allow that.
        /// </summary>
        private const bool ShouldWriteLogMessage = false;

        /// <summary>
        /// Gets the mandatory selections that are empty.
        /// </summary>
        public IEnumerable<ISelection> EmptyMandatorySelections { get; private set; } = Enumerable.Empty<ISelection>();

        /// <summary>
        /// Initializes a new instance of the <see cref="MandatorySelectionIsEmptyException"/> class.
        /// </summary>
        public MandatorySelectionIsEmptyException()
        {
            this.ExceptionSeverityLevel = SeverityLevel;
            this.WriteLogMessage = ShouldWriteLogMessage;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MandatorySelectionIsEmptyException"/> class.
        /// </summary>
        public MandatorySelectionIsEmptyException(IEnumerable<ISelection> emptyMandatorySelections)
            : base(CalculateMessage(emptyMandatorySelections))
        {
            // This check runs after the base constructor, which has already built the message;
            // CalculateMessage tolerates null.
            Contract.RequiresNotNull(emptyMandatorySelections, nameof(emptyMandatorySelections));

            this.EmptyMandatorySelections = emptyMandatorySelections;
            this.ExceptionSeverityLevel = SeverityLevel;
            this.WriteLogMessage = ShouldWriteLogMessage;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MandatorySelectionIsEmptyException"/> class.
        /// </summary>
        protected MandatorySelectionIsEmptyException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Severity and logging flags are reset after deserialization, since these constructors
            // set them rather than reading them from the stream.
            this.ExceptionSeverityLevel = SeverityLevel;
            this.WriteLogMessage = ShouldWriteLogMessage;
        }

        private static string CalculateMessage(IEnumerable<ISelection> emptyMandatorySelections)
        {
            string result = "One or more mandatory selections are empty. The report cannot be run until a value is selected.";

            // Lists each dimension caption once per selection that uses it, so a caption can
            // repeat; with none given only the generic text is used.
            if (emptyMandatorySelections != null && emptyMandatorySelections.Any())
            {
                var dimensionCaptions = emptyMandatorySelections
                    .SelectMany(x => x.Dimensions.Select(y => y.Caption));

                string dimensionLabel = " The mandatory selections are related to the following dimensions: " + string.Join(", ", dimensionCaptions);
                result += dimensionLabel;
            }

            return result;
        }
    }
}
