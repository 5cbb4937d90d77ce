/*
 * Builds the fixed set of side panels: the constructor resolves a regression-test panel and a
 * chatbot panel from the shared IoC container, keeps each in its own property and adds both, in
 * that order, to Panels.
 */
using System.Collections.ObjectModel;
using System.Security;
using System.Windows;

using Microsoft.Extensions.Logging;

using QuasaRia.Core.Contracts;
using QuasaRia.Core.Helpers;
using Microsoft.Win32;

using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.Core.IoC;
using QuasaRia.UI.WPF.ViewModels.Messages;
using QuasaRia.UI.WPF.ViewModels.Chatbot;
using QuasaRia.UI.WPF.ViewModels.SidePanels.Playlists;

namespace QuasaRia.UI.WPF.ViewModels.SidePanels
{
    public class SidePanelCollectionViewModel : QuasaRiaViewModel
    {
        #region Public Properties

        /// <summary>
        /// The constructor fills this once, and nothing here adds or removes panels later, so it
        /// holds just the two resolved panels.
        /// </summary>
        public ObservableCollection<IDockableViewModel> Panels { get; } = new ObservableCollection<IDockableViewModel>();

        public RegressionTestPanelViewModel PlaylistPanelViewModel
        {
            get;
            private set;
        }

        public ChatbotPanelViewModel ChatbotPanelViewModel
        {
            get;
            private set;
        }

        #endregion Public Properties

        public SidePanelCollectionViewModel()
        {
            PlaylistPanelViewModel = IocContainer.Instance.Get<RegressionTestPanelViewModel>();
            this.Panels.Add(PlaylistPanelViewModel);

            ChatbotPanelViewModel = IocContainer.Instance.Get<ChatbotPanelViewModel>();
            this.Panels.Add(ChatbotPanelViewModel);
        }
    }
}
