/*
 * Claim types for report design permissions. Each identifier is the root namespace followed by
 * "ReportDesign/" and the claim name. The Description attributes give a display caption for the
 * group and for each claim. Because the properties are instance members, reading them needs an
 * instance; that is how the overridden BaseNamespace takes effect.
 */
using System.ComponentModel;

namespace QuasaRia.Core.Security.ClaimTypes.ReportDesign
{
    [Description("Report Design")]
    public class ReportDesignClaimTypes : ClaimTypes
    {
        protected override string BaseNamespace
        {
            // Extends the root prefix, so CreateNewReportTemplate resolves to the root plus
            // "ReportDesign/CreateNewReportTemplate". Any property built on BaseNamespace inherits
            // this segment.
            get { return base.BaseNamespace + "ReportDesign/"; }
        }

        [Description("Create New Report Template")]
        public string CreateNewReportTemplate
        {
            get { return BaseNamespace + "CreateNewReportTemplate"; }
        }

        [Description("Manage Available Dimensions")]
        public string ManageAvailableDimensions
        {
            get { return BaseNamespace + "ManageAvailableDimensions"; }
        }

        [Description("Manage Available Members")]
        public string ManageAvailableMembers
        {
            get { return BaseNamespace + "ManageAvailableMembers"; }
        }

        [Description("Edit Report Properties")]
        public string EditReportProperties
        {
            get { return BaseNamespace + "EditReportProperties"; }
        }

        [Description("Edit Drill Throughs")]
        public string EditDrillThroughs
        {
            get { return BaseNamespace + "EditDrillThroughs"; }
        }

        /// <summary>
        /// The displayed caption and the identifier differ: the caption holds a slash, while the
        /// claim name uses "Or".
        /// </summary>
        [Description("Edit Dimension/Member Captions")]
        public string EditDimensionOrMemberCaptions
        {
            get { return BaseNamespace + "EditDimensionOrMemberCaptions"; }
        }

        [Description("Edit Formatting")]
        public string EditFormatting
        {
            get { return BaseNamespace + "EditFormatting"; }
        }

        [Description("Edit Buckets")]
        public string EditBuckets
        {
            get { return BaseNamespace + "EditBuckets"; }
        }

        [Description("Edit Report Title")]
        public string EditReportTitle
        {
            get { return BaseNamespace + "EditReportTitle"; }
        }
    }
}
