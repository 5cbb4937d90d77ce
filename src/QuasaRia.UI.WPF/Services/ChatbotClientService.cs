/*
 * Checks whether the chatbot service is available and builds the URI that the UI uses to embed the
 * chatbot page. GetEmbeddedEndpoint starts from the configured server URL and replaces its path
 * with /Chatbot/Embed. It then sets a query string that carries the current user's name and the
 * application code.
 */
using System;
using System.Collections.Specialized;
using System.Threading.Tasks;
using QuasaRia.Core.ApiClient.Chatbot;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Security;
using QuasaRia.Core.Web;
using QuasaRia.Core.CommonInterfaces.Application;
using System.Web;

namespace QuasaRia.UI.WPF.Services
{
    public class ChatbotClientService
    {
        private readonly ChatbotApi chatbotApi;
        private readonly ServerUrl serverUrl;
        private readonly ISecurityInfo securityInfo;

        public ChatbotClientService(ChatbotApi chatbotApi, ServerUrl serverUrl, ISecurityInfo securityInfo)
        {
            this.chatbotApi = chatbotApi;
            this.serverUrl = serverUrl;
            this.securityInfo = securityInfo;
        }

        public async Task<bool> DetermineIsChatbotAvailable()
        {
            return await chatbotApi.Available();
        }

        public Uri GetEmbeddedEndpoint()
        {
            string serverUrl = this.serverUrl.Url;
            string path = "/Chatbot/Embed";
            // Assigning Path replaces any path already in the server URL, so only its scheme, host
            // and port carry over.
            UriBuilder uriBuilder = new UriBuilder(serverUrl) { Path = path };

            // A collection from ParseQueryString URL-encodes values in ToString, giving for
            // example "Username=a%20b&Application=X".
            NameValueCollection queryString = HttpUtility.ParseQueryString(string.Empty);

            string username = AuthenticationHelper.GetUsername(this.securityInfo.ClaimsPrincipal);
            queryString.Add("Username", username);

            var app = ApplicationInfo.Instance.ApplicationCode;
            queryString.Add("Application", app.ToString());

            // Setting Query replaces any query that was part of the server URL.
            uriBuilder.Query = queryString.ToString();

            return uriBuilder.Uri;
        }

    }
}
