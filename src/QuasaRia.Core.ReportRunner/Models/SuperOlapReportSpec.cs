/*
 * Describes one report run (which report, progress sink, cancellation token, security context and
 * operation id) and provides a fluent builder to assemble it. The spec's constructor is internal,
 * so outside this assembly specs come only from the builder, which seeds each new spec with a
 * random GUID operation id and a fresh cancellation token that setters may replace.
 */
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.ReportProgress;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Threading;

namespace QuasaRia.Core.ReportRunner.Models
{
    public class SuperOlapReportSpec
    {
        public string? OperationId { get; set; }

        public INotifyProgress NotifyProgress { get; set; } = new NullNotifyProgress();

        public ThreadCancellationToken? ThreadCancellationToken { get; set; }

        /// <summary>
        /// Not set by Reset; callers must supply it through SetOlapReport before the spec is
        /// dispatched.
        /// </summary>
        public OlapReport OlapReport { get; set; } = default!;

        public ISecurityInfo? SecurityInfo { get; set; }

        internal SuperOlapReportSpec() { }
    }


    public class SuperOlapReportSpecBuilder
    {
        private SuperOlapReportSpec superOlapReportSpec = default!;

        public SuperOlapReportSpecBuilder()
        {
            Reset();
        }

        /// <summary>
        /// Starts a new spec, so one builder can produce several independent specs.
        /// </summary>
        public SuperOlapReportSpecBuilder Reset()
        {
            superOlapReportSpec = new ();
            superOlapReportSpec.OperationId = System.Guid.NewGuid().ToString();
            superOlapReportSpec.ThreadCancellationToken = new ();
            return this;
        }

        /// <summary>
        /// Returns the builder's own instance, not a copy; later setter calls change the built spec
        /// until Reset creates a new one.
        /// </summary>
        public SuperOlapReportSpec Build()
        {
            return superOlapReportSpec;
        }

        public SuperOlapReportSpecBuilder SetOperationId(string operationId)
        {
            superOlapReportSpec.OperationId = operationId;
            return this;
        }

        public SuperOlapReportSpecBuilder SetOlapReport(
            OlapReport olapReport)
        {
            superOlapReportSpec.OlapReport = olapReport;
            return this;
        }

        public SuperOlapReportSpecBuilder SetSecurityInfo(
            ISecurityInfo securityInfo)
        {
            superOlapReportSpec.SecurityInfo = securityInfo;
            return this;
        }

        public SuperOlapReportSpecBuilder SetNotifyProgress(
            INotifyProgress notifyProgress)
        {
            superOlapReportSpec.NotifyProgress = notifyProgress;
            return this;
        }

        public SuperOlapReportSpecBuilder SetThreadCancellationToken(
            ThreadCancellationToken threadCancellationToken)
        {
            superOlapReportSpec.ThreadCancellationToken = threadCancellationToken;
            return this;
        }
    }
}
