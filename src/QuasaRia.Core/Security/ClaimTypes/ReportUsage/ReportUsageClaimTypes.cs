/*
 * Claim types for report usage permissions, such as opening, running, saving and exporting
 * reports. Each is the root namespace plus "ReportUsage/" plus the claim name, reached through the
 * overridden BaseNamespace on an instance. The Description attributes supply the captions shown
 * for the group and for each claim.
 */
using System.ComponentModel;

namespace QuasaRia.Core.Security.ClaimTypes.ReportUsage
{
    [Description("Report Usage")]
    public class ReportUsageClaimTypes : ClaimTypes
    {
        protected override string BaseNamespace
        {
            // Adds the group segment, so RunReport becomes the root plus "ReportUsage/RunReport".
            get { return base.BaseNamespace + "ReportUsage/"; }
        }

        [Description("New Report")]
        public string NewReport
        {
            get { return BaseNamespace + "NewReport"; }
        }

        [Description("Open Report")]
        public string OpenReport
        {
            get { return BaseNamespace + "OpenReport"; }
        }

        [Description("Run Report")]
        public string RunReport
        {
            get { return BaseNamespace + "RunReport"; }
        }

        [Description("Run All Reports")]
        public string RunAllReports
        {
            get { return BaseNamespace + "RunAllReports"; }
        }

        [Description("Save Report")]
        public string SaveReport
        {
            get { return BaseNamespace + "SaveReport"; }
        }

        [Description("Save Report As")]
        public string SaveReportAs
        {
            get { return BaseNamespace + "SaveReportAs"; }
        }

        [Description("Save All Reports")]
        public string SaveAllReports
        {
            get { return BaseNamespace + "SaveAllReports"; }
        }

        [Description("Save Report As Template")]
        public string SaveReportAsTemplate
        {
            get { return BaseNamespace + "SaveReportAsTemplate"; }
        }

        [Description("Export Report to Excel")]
        public string ExportReportToExcel
        {
            get { return BaseNamespace + "ExportReportToExcel"; }
        }

        /// <summary>
        /// The caption here is the identifier itself without spaces; the same holds for the JSON
        /// export entry below.
        /// </summary>
        [Description("ExportReportToXml")]
        public string ExportReportToXml
        {
            get { return BaseNamespace + "ExportReportToXml"; }
        }

        [Description("ExportReportToJson")]
        public string ExportReportToJson
        {
            get { return BaseNamespace + "ExportReportToJson"; }
        }
    }
}
