/*
 * Holds the route segments for the app's pages and the query-string keys used alongside them.
 * Navigation and parsing code can share these literal strings instead of repeating them.
 */
namespace QuasaRia.WebReader.Components.Url;
public static class UrlConstants
{
    public static class Pages
    {
        public const string Login = "login";
        public const string Logout = "logout";
        public const string RepositorySelector = "repository-selector";
        public const string Report = "report";
        public const string EmbeddedReport = "embedded-report";
        public const string EmbeddedBrowseReports = "embedded-browse-reports";
        /// <summary>
        /// The route value differs from the constant's name, so routes must use the value.
        /// </summary>
        public const string LoginWithNwToken = "login-pritenex-token";
        public const string ChangePassword = "change-password";
        public const string Diagnostics = "diagnostics";
        public const string CallBack = "callback";
    }

    public static class QueryParams
    {
        public const string ReturnUrl = "returnUrl";
        public const string ReportId = "reportId";
        public const string RunReport = "runReport";
        public const string RepositoryUrl = "repositoryUrl";
        /// <summary>
        /// Key casing varies here between camelCase, all lowercase and PascalCase, so copy each
        /// literal exactly as written.
        /// </summary>
        public const string NwRefreshToken = "nwrefreshtoken";
        public const string DrillThroughEventId = "drillThroughEventId";
        public const string ServerUrl = "serverUrl";

        public const string NwExternalThemeKey = "ext-thm"; // Compactness due to testing this approach in Page Routes
        public const string NwExternalThemeVal = "true"; // Compactness due to testing this approach in Page Routes

        public const string NwOverrideUserCompanyId = "OverrideUserCompanyId";
        public const string NwOverrideOrgUnitId = "OverrideOrgUnitId";
    }
}
