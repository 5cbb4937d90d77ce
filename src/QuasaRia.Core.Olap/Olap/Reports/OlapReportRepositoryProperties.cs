/*
 * String keys for report repository properties specific to OLAP reports, added to those inherited
 * from ReportRepositoryProperties.
 */
using QuasaRia.Core.Reports;

namespace QuasaRia.Core.Olap.Reports
{
    public class OlapReportRepositoryProperties : ReportRepositoryProperties
    {
        /// <summary>
        /// Each value is prefixed with "OlapReport." so these keys stay apart from the inherited
        /// ones.
        /// </summary>
        public const string CubeUniqueName = "OlapReport.CubeUniqueName";
        public const string CompatibleCatalog = "OlapReport.CompatibleCatalog";
        public const string DimensionInUse = "OlapReport.DimensionInUse";
        public const string Module = "OlapReport.Module";
        public const string ShortCode = "OlapReport.ShortCode";
        public const string QuasaRiaVersion = "OlapReport.QuasaRiaVersion";
        public const string IsPlanningEnabled = "OlapReport.IsPlanningEnabled";
    }
}
