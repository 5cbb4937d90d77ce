/*
 * Carries the report, the caller's security info and a fresh operation id through a reset of
 * non-persisted state, while collecting validation messages. Clone makes a copy that shares the
 * report and security info but has its own message list.
 */
using QuasaRia.Core.Reports;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Validation;
using System;
using System.Collections.Generic;

namespace QuasaRia.Core.Serialization.Reports
{
    public class ResetNonPersistablesEventArgs : EventArgs, ICloneable
    {
        public Report Report { get; private set; }

        private List<ValidationMessage> validationMessages = new List<ValidationMessage>();
        public IEnumerable<ValidationMessage> ValidationMessages
        {
            get { return validationMessages; }
        }

        public ISecurityInfo SecurityInfo { get; private set; }

        public Guid OperationId { get; private set; }

        public ResetNonPersistablesEventArgs(Report report, ISecurityInfo securityInfo)
        {
            // Both arguments are required. Each instance gets a new OperationId, which a Clone
            // keeps.
            Contracts.Contract.RequiresNotNull(report, nameof(report));
            Contracts.Contract.RequiresNotNull(securityInfo, nameof(securityInfo));


            Report = report;
            SecurityInfo = securityInfo;
            OperationId = Guid.NewGuid();
        }

        public void AddValidationMessage(string message, ValidationLevel level = ValidationLevel.Warning)
        {
            // Empty or null messages are rejected; the level defaults to Warning.
            Contracts.Contract.RequiresNotNullOrEmpty(message, nameof(message));
            validationMessages.Add(new ValidationMessage { Level = level, Message = message });
        }

        public void AddValidationMessages(IEnumerable<ValidationMessage> messages)
        {
            Contracts.Contract.RequiresNotNull(messages, nameof(messages));
            this.validationMessages.AddRange(messages);
        }

        public virtual object Clone()
        {
            ResetNonPersistablesEventArgs ca = (ResetNonPersistablesEventArgs)this.MemberwiseClone();

            // MemberwiseClone would share the list. Copying it means messages added to the clone
            // do not appear in the original, and the reverse.
            ca.validationMessages = new List<ValidationMessage>(this.validationMessages);
            ca.OperationId = this.OperationId;

            return ca;
        }
    }
}
