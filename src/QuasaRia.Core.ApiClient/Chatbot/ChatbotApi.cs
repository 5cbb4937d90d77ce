/*
 * Asks the server whether the chatbot feature is available, and publishes the path and query
 * parameter names used to build the chatbot embed address.
 */
using System;
using System.Threading.Tasks;
using QuasaRia.Core.QuasaRiaServerApi;
using Microsoft.Extensions.Logging;

namespace QuasaRia.Core.ApiClient.Chatbot
{
    public class ChatbotApi : QuasaRiaServerControllerApi
    {
        /// <summary>
        /// Public so callers can build the embed URL themselves from the path and the Username and
        /// Application parameter names.
        /// </summary>
        public const string EmbedUrl = "/Chatbot/Embed";
        public const string EmbedUrlUsernameQueryParamName = "Username";
        public const string EmbedUrlApplicationQueryParamName = "Application";

        private const string AvailableUri = "Api/Chatbot/Available";
        private readonly ILogger<ChatbotApi> logger;


        public ChatbotApi(QuasaRiaServerApiConnection apiConnection, ILogger<ChatbotApi> logger)
            : base(apiConnection)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Any exception in the try block, including one from EnsureSuccess, is logged and returned
        /// as false, so callers never see an exception.
        /// </summary>
        public async Task<bool> Available()
        {
            try
            {
                logger.LogDebug("Determining Chatbot availability at: {AvailableUri}", AvailableUri);
                var result = await ApiGetAsync<bool>(AvailableUri);
                result.EnsureSuccess();
                return result.Result;
            }
            catch (Exception e)
            {
                logger.LogError(e, "Could not determine Chatbot availability.");
                return false;
            }
        }
    }
}
