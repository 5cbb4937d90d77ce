/*
 * Hosts the chatbot panel, whose view model is resolved when the field is initialised. After
 * initialisation, the view model configures the embedded WebView2 control, and then the view is
 * redrawn.
 */
using System;
using Microsoft.Web.WebView2.Core;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using QuasaRia.Core.IoC;
using QuasaRia.UI.WPF.ViewModels.Chatbot;

namespace QuasaRia.UI.WPF.Views.Chatbot
{
    /// <summary>
    /// Interaction logic for ChatbotView.xaml
    /// </summary>
    public partial class ChatbotView : UserControl
    {
        #region Constructor
        public ChatbotView()
        {
            InitializeComponent();
            // The field initializer runs before this constructor body, so viewModel is already set
            // here and in OnInitialized.
            this.DataContext = viewModel;
        }

        //Initialize WebView2 runtime controls
        protected override async void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // The configuration is awaited before InvalidateVisual, so the redraw follows a
            // configured control.
            await viewModel.ConfigureWebView2Control(webView);
            this.InvalidateVisual();
        }

        private ChatbotPanelViewModel viewModel = IocContainer.Instance.Get<ChatbotPanelViewModel>();
        #endregion
    }
}
