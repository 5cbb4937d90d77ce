/*
 * Collects the outcome of resolving drill-through criteria: an optional single-dimension selection
 * plus any validation messages raised on the way. Callers add messages one at a time and then test
 * the two flags.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Validation;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.Core.Olap.Reports.DrillThroughs
{
    internal class DrillThroughCriteriaResult
    {
        public SingleDimensionSelection SingleDimensionSelection { get; set; }
        public IEnumerable<ValidationMessage> ValidationMessages { get { return validationMessages; } }

        private List<ValidationMessage> validationMessages = new List<ValidationMessage>();

        public bool HasValidationMessages { get { return validationMessages.Any(); } }
        /// <summary>
        /// Only Error-level messages count here, so a result holding only warnings has messages but
        /// no errors.
        /// </summary>
        public bool HasValidationErrors { get { return validationMessages.Any((m) => m.Level == ValidationLevel.Error); } }

        public void AddValidationMessage(string message, ValidationLevel level = ValidationLevel.Error)
        {
            // An empty or null message is rejected before it is stored; the level defaults to
            // Error.
            Contract.RequiresNotNullOrEmpty(message, "message");
            validationMessages.Add(new ValidationMessage() { Level = level, Message = message });
        }
    }
}
