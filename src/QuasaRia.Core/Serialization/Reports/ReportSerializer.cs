/*
 * Serializer for Report types. After deserialization it lets the report reset its non-persisted
 * state through an event-args object and returns the messages collected there.
 */
using QuasaRia.Core.Reports;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Validation;
using System.Collections.Generic;

namespace QuasaRia.Core.Serialization.Reports
{
    public class ReportSerializer<T> : Serializer<T> where T : Report
    {
        protected virtual ResetNonPersistablesEventArgs CreateResetNonPersistablesEventArgs(Report report, ISecurityInfo securityInfo)
        {
            // Virtual hook so a subclass can supply a derived args type carrying extra context.
            return new ResetNonPersistablesEventArgs(report, securityInfo);
        }

        protected override IEnumerable<ValidationMessage> ResetNonPersistables(T report, ISecurityInfo securityInfo)
        {
            var args = CreateResetNonPersistablesEventArgs(report, securityInfo);
            // The report writes any problems into args while resetting, and those messages become
            // the deserialization's validation messages.
            report.ResetNonPersistables(args);
            return args.ValidationMessages;
        }
    }
}
