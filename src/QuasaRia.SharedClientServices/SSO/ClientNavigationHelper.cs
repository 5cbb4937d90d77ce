/*
 * Builds the URL that starts single sign-on at /SingleSignOn/SignIn, carrying the application
 * code, callback, optional device name and a hash of them. The server entry point first reduces
 * the return URL to a site-relative path.
 */
using System;
using System.Web;
using QuasaRia.Core.CommonInterfaces.Application;
using QuasaRia.Core.Extensions;

namespace QuasaRia.SharedClientServices.SSO
{
    public static class ClientNavigationHelper
    {
        /// <summary>
        /// returns the url used to redirect to the QuasaRia /SingleSignOn/SignIn page
        /// </summary>
        /// <param name="serverUrl">the url this client connects to, null if this is the QuasaRia Server web</param>
        public static string CreateStartSsoUrl(string serverUrl, string callbackUrl, string deviceName)
        {
            // ParseQueryString on an empty string gives an empty writable collection whose
            // ToString emits a URL-encoded query.
            var queryStringParams = HttpUtility.ParseQueryString("");
            var application = ApplicationInfo.Instance.ApplicationCode;
            queryStringParams.Add("applicationCode", application.ToString());
            queryStringParams.Add("callback", callbackUrl);
            if (!string.IsNullOrEmpty(deviceName))
            {
                queryStringParams.Add("deviceName", deviceName);
            }
            // The hash always covers the device name, even when it is empty and left out of the
            // query.
            queryStringParams.Add("hash", CreateHash(application, callbackUrl, deviceName));

            string url;
            // An empty serverUrl gives a relative URL on the current site; otherwise scheme, host
            // and port come from serverUrl and the path and query are replaced.
            if (string.IsNullOrEmpty(serverUrl))
            {
                //same server
                url = @"/SingleSignOn/SignIn?" + queryStringParams;
            }
            else
            {
                var uri = new Uri(serverUrl, UriKind.Absolute);
                var uriB = new UriBuilder(uri)
                {
                    Path = @"/SingleSignOn/SignIn",
                    Query = queryStringParams.ToString()
                };
                url = uriB.ToString();
            }

            return url;
        }

        private static string CreateHash(Core.Applications.QuasaRiaApplication application, string callbackUrl, string deviceName)
        {
            return QueryParameterHasher.ComputeHash(application, callbackUrl, deviceName);
        }

        public static string CreateStartSsoUrlForQuasaRiaServer(string returnUrl = null)
        {
            string callBackUrl = returnUrl ?? "/";
            // e.g. null gives "/", and "reports" becomes "/reports".
            if (!callBackUrl.StartsWith("/"))
            {
                callBackUrl = "/" + callBackUrl;
            }
            // A browser reads a leading "//" or "/\" as the start of a host name, so such values,
            // e.g. "\host" after the step above, collapse to "/".
            if (callBackUrl.StartsWith("//") || callBackUrl.StartsWith("/\\"))
            {
                callBackUrl = "/";
            }

            return CreateStartSsoUrl(null, callBackUrl, string.Empty);
        }
    }
}
