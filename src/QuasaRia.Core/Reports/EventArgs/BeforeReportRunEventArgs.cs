/*
 * Lets handlers of the pre-run event inspect or replace the report spec and collect validation
 * messages, which the raiser can read back once every handler has run.
 */
using System.Collections.Generic;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Validation;

namespace QuasaRia.Core.Reports.EventArgs
{
    public class BeforeReportRunEventArgs : System.EventArgs
    {
        /// <summary>
        /// One list per event instance, shared by all handlers, so messages accumulate in handler
        /// order.
        /// </summary>
        private List<ValidationMessage> validationMessages = new List<ValidationMessage>();

        public ReportSpec ReportSpec { get; set; }

        /// <summary>
        /// Returns the underlying list rather than a copy, so messages added later show up in
        /// enumerations started after them.
        /// </summary>
        public IEnumerable<ValidationMessage> ValidationMessages => validationMessages;

        /// <summary>
        /// Empty or null text is rejected; the level defaults to Warning.
        /// </summary>
        public void AddValidationMessage(string message, ValidationLevel level = ValidationLevel.Warning)
        {
            Contract.RequiresNotNullOrEmpty(message, nameof(message));
            validationMessages.Add(new ValidationMessage
            {
                Level = level,
                Message = message
            });
        }

        /// <summary>
        /// The sequence itself must not be null; its elements are appended as they are.
        /// </summary>
        public void AddValidationMessages(IEnumerable<ValidationMessage> messages)
        {
            Contract.RequiresNotNull(messages, nameof(messages));
            validationMessages.AddRange(messages);
        }
    }
}
