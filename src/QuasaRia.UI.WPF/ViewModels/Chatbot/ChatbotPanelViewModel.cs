/*
 * Hosts a chat web page in a side panel and sends links the user clicks there to an outside
 * process instead. ConfigureWebView2Control must run before ShowChat can reload the page, because
 * the stored control is set only after setup succeeds. The navigation handler lets reloads,
 * non-user navigations and the chat endpoint through, and cancels every other non-empty user
 * navigation. Setup and navigation failures are logged and shown in the message panel. Dispose
 * detaches the handler.
 */
using Diagnostics = System.Diagnostics;
using Threading = System.Threading;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;

using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

using QuasaRia.Core;
using QuasaRia.UI.WPF.Services;
using System;

namespace QuasaRia.UI.WPF.ViewModels.Chatbot
{
    public class ChatbotPanelViewModel : QuasaRia.UI.WPF.ViewModels.SidePanels.SidePanelViewModel, IDisposable
    {
        private readonly ChatbotClientService chatbotClientService;
        private readonly ILogger<ChatbotPanelViewModel> logger;

        /// <summary>
        /// Created with the panel and receives the errors caught in setup and navigation.
        /// </summary>
        public QuasaRia.UI.WPF.ViewModels.Messages.MessagePanelViewModel MessagePanelViewModel { get; }
            = new QuasaRia.UI.WPF.ViewModels.Messages.MessagePanelViewModel();

        public ChatbotPanelViewModel(ChatbotClientService chatbotClientService, ILogger<ChatbotPanelViewModel> logger)
        {
            this.chatbotClientService = chatbotClientService;
            this.logger = logger;

            Title = "Chat";
            Visible = false;

            var iconUri = "pack://application:,,,/QuasaRia.UI.WPF;component/Resources/Icons/UserInterface/Chat/messagebot-24.png";
            // If the converted value is not an ImageSource, the cast yields null and the panel has
            // no icon.
            var icon = new System.Windows.Media.ImageSourceConverter()
                .ConvertFromInvariantString(iconUri) as System.Windows.Media.ImageSource;
            IconSource = icon;
        }

        public void ShowChat()
        {
            // An already visible panel returns here, so showing it twice does not reload the page.
            if (Visible)
                return;

            if (webViewElementRef is not null)
            {
                webViewElementRef.Source = chatbotClientService.GetEmbeddedEndpoint();
                webViewElementRef.Reload();
            }

            Visible = true;
        }

        /// <summary>
        /// Null before setup succeeds and after Dispose; while null, ShowChat only sets Visible.
        /// </summary>
        private WebView2? webViewElementRef;

        public async Task ConfigureWebView2Control(WebView2 webView)
        {
            try
            {
                var dataFolderPath = Core.ApplicationPaths.Paths.ApplicationDataFolder;
                // Gives WebView2 the application data folder as its user data folder.
                var environment = await CoreWebView2Environment.CreateAsync(null, dataFolderPath);

                await webView.EnsureCoreWebView2Async(environment);

                // Stored only after the core is ready, so a failed setup leaves the reference
                // null.
                webViewElementRef = webView;
                webViewElementRef.Source = chatbotClientService.GetEmbeddedEndpoint();
                webViewElementRef.NavigationStarting += WebView_NavigationStarting;
            }
            catch (Exception ex)
            {
                var message = $"Failed to configure the WebView2 Control for Chat.";
                logger.LogError(ex, message);
                MessagePanelViewModel.SetError(ex, message);
            }
        }

        public void WebView_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            try
            {
                if (e.NavigationKind == CoreWebView2NavigationKind.Reload)
                    return;

                if (e.IsUserInitiated == false)
                    return;

                var embeddedLink = chatbotClientService.GetEmbeddedEndpoint();
                // Compares exact strings, so the same address with a different trailing slash
                // counts as an outside link.
                if (e.Uri == embeddedLink.ToString())
                    return;

                if (string.IsNullOrEmpty(e.Uri))
                    return;

                // Cancelled before the scheme check, so a non-HTTP link such as mailto is blocked
                // and not opened anywhere.
                e.Cancel = true;

                if (!Uri.TryCreate(e.Uri, UriKind.Absolute, out var targetUri)
                    || (targetUri.Scheme != Uri.UriSchemeHttp && targetUri.Scheme != Uri.UriSchemeHttps))
                    return;

                Diagnostics.Process.Start(new Diagnostics.ProcessStartInfo(targetUri.AbsoluteUri));
            }
            catch (Exception ex)
            {
                var message = $"Failed to navigate to the URL {e.Uri}";
                logger.LogError(ex, message);
                MessagePanelViewModel.SetError(ex, message);
            }
        }

        public void Dispose()
        {
            if (webViewElementRef is not null)
            {
                // Unsubscribing here stops the control from calling this handler after the panel
                // is disposed.
                webViewElementRef.NavigationStarting -= WebView_NavigationStarting;
                webViewElementRef = null;
            }
        }
    }
}
