/*
 * Serializes OlapReport instances through the generic report serializer. It sets up obsolete-type
 * handling at construction and supplies OLAP-specific arguments for resetting non-persistable
 * state.
 */
namespace QuasaRia.Core.Olap.Reports.Serialization
{
    using QuasaRia.Core.Olap.Serialization;
    using QuasaRia.Core.Reports.Olap;
    using QuasaRia.Core.Security.SecurityInfo;
    using QuasaRia.Core.Serialization.Reports;
    using QuasaRia.Core.Reports;

    public class OlapReportSerializer : ReportSerializer<OlapReport>
    {
        public OlapReportSerializer() : base()
        {
            SerializationHelper.ConfigureObsoleteTypes<OlapReport>(this);
        }

        /// <summary>
        /// The direct cast throws InvalidCastException if the report passed in is not an
        /// OlapReport.
        /// </summary>
        protected override ResetNonPersistablesEventArgs CreateResetNonPersistablesEventArgs(Report report, ISecurityInfo securityInfo)
        {
            return new OlapResetNonPersistablesEventArgs((OlapReport)report, securityInfo);
        }
    }
}
