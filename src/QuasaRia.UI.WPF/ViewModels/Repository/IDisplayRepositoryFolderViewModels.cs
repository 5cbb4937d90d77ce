using System;
using QuasaRia.UI.WPF.ViewModels.Messages;

namespace QuasaRia.UI.WPF.ViewModels.Repository
{
    public interface IDisplayRepositoryFolderViewModels
    {
        MessagePanelViewModel MessagePanelViewModel { get; }

        /// <summary>
        /// The delegate used to close the view.
        /// </summary>
        Action CloseAction { get; set; }

        void RefreshClipboardCommands();

    }

}
