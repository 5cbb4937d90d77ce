/*
 * Builds relative URLs for opening reports and for browsing reports, choosing between direct
 * routes and the login-pritenex-token route. Direct report links are plain 'report?reportId=...'
 * paths. Drill-through links extend them and, in embedded mode, become the returnUrl of the login
 * route together with the refresh token and the repository server URL. Both embedded builders go
 * through the login route with the repository URL and add ext-thm=true.
 */
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex;
using QuasaRia.SharedClientServices.RepositoryServerProvider;
using QuasaRia.WebReader.Components.EmbeddedReports;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.WebUtilities;

namespace QuasaRia.WebReader.Components.Url
{
    /// <summary>
    /// Gives you the ability to generate Urls to different locations appropriately.
    /// </summary>
    public class UrlGenerator
    {
        private readonly PritenexRefreshTokenProvider pritenexRefreshTokenProvider;
        private readonly IEmbeddedModeService embeddedModeService;
        private readonly IRepositoryServerProvider repositoryServerProvider;

        public UrlGenerator(PritenexRefreshTokenProvider pritenexRefreshTokenProvider,
            IEmbeddedModeService embeddedModeService,
            IRepositoryServerProvider repositoryServerProvider)
        {
            this.pritenexRefreshTokenProvider = pritenexRefreshTokenProvider;
            this.embeddedModeService = embeddedModeService;
            this.repositoryServerProvider = repositoryServerProvider;
        }

        public string BuildOpenReportUrl(Guid reportId)
        {
            // Open a report into the WebReader.
            return QueryHelpers.AddQueryString("report", "reportId", reportId.ToString());
        }

        public string BuildOpenReportUrlForDrillThrough(Guid reportId, Guid drillThroughEventId)
        {
            // Starts from 'report?reportId=<guid>', so the extra parameter can be added after a
            // bare ampersand; a Guid's default string needs no encoding.
            string openReport = BuildOpenReportUrl(reportId);

            openReport += $"&drillThroughEventId={drillThroughEventId}";

            // In embedded mode the whole direct link becomes an encoded returnUrl value, giving
            // 'login-pritenex-token?returnUrl=...&nwrefreshtoken=...&repositoryUrl=...', because
            // QueryBuilder's string starts with '?'.
            if (embeddedModeService.ViewReportMode == QuasaRia.Web.Core.Reports.EmbeddedReport.ViewReportMode.Embedded)
            {
                var qb = new QueryBuilder();
                qb.Add("returnUrl", openReport);
                qb.Add("nwrefreshtoken", pritenexRefreshTokenProvider.RefreshToken.RawData);
                qb.Add("repositoryUrl", repositoryServerProvider.ServerUrl);
                openReport = $"login-pritenex-token{qb}";
            }

            return openReport;
        }

        public string BuildEmbeddedReportUrl(Guid reportId,
            bool includeCompanyOrgUnitOverride)
        {
            // Open the embedded report to the login and then redirect to the embedded report.
            string embeddedReportWithParams = QueryHelpers.AddQueryString(
                "embedded-report", // path
                "reportId", // Name of param
                reportId.ToString()); // Value of param


            // The login URL already has a query string, so AddQueryString appends ext-thm with
            // '&'; the embedded report path and its reportId end up encoded inside returnUrl.
            string loginTokenEmbeddedUrl = BuildEmbeddedUrlWithLogin(embeddedReportWithParams);
            // Add the External-Theme=true param for Pritenex.
            loginTokenEmbeddedUrl = QueryHelpers.AddQueryString(loginTokenEmbeddedUrl,
                "ext-thm", "true");

            if (includeCompanyOrgUnitOverride)
            {
                // The two override values are fixed literal strings, added URL-encoded exactly as
                // written.
                loginTokenEmbeddedUrl = QueryHelpers.AddQueryString(loginTokenEmbeddedUrl,
                "OverrideUserCompanyId", "${ SV.nwsvoverrideusercompanyid.id }");
                loginTokenEmbeddedUrl = QueryHelpers.AddQueryString(loginTokenEmbeddedUrl,
                "OverrideOrgUnitId", "${ SV.nwsvoverrideuserorgunitid.id }");
            }

            return loginTokenEmbeddedUrl;
        }

        public string BuildEmbeddedBrowseReportsUrl()
        {
            string embeddedReportWithParams = "embedded-browse-reports";

            string loginTokenEmbeddedUrl = BuildEmbeddedUrlWithLogin(embeddedReportWithParams);
            // Add the External-Theme=true param for Pritenex.
            loginTokenEmbeddedUrl = QueryHelpers.AddQueryString(loginTokenEmbeddedUrl,
                "ext-thm", "true");

            return loginTokenEmbeddedUrl;
        }

        /// <summary>
        /// Sends the refresh token and the repository URL but no returnUrl.
        /// </summary>
        public string BuildBrowseReportsUrl()
        {
            var qb = new QueryBuilder();
            qb.Add("nwrefreshtoken", pritenexRefreshTokenProvider.RefreshToken.RawData);
            qb.Add("repositoryUrl", repositoryServerProvider.ServerUrl);
            return $"login-pritenex-token{qb}";
        }

        /// <summary>
        /// Used by both embedded builders; unlike BuildBrowseReportsUrl it sends no refresh token,
        /// only returnUrl and repositoryUrl.
        /// </summary>
        private string BuildEmbeddedUrlWithLogin(string returnUrlAfterLogin = "/")
        {
            var qb = new QueryBuilder();
            qb.Add("returnUrl", returnUrlAfterLogin);
            qb.Add("repositoryUrl", repositoryServerProvider.ServerUrl);
            return $"login-pritenex-token{qb}";
        }
    }
}
