using System.Windows.Controls;

using QuasaRia.UI.WPF.ViewModels.SidePanels.Playlists;

namespace QuasaRia.UI.WPF.Views.SidePanels.Playlists
{
    /// <summary>
    /// Interaction logic for PlaylistPanelView.xaml
    /// </summary>
    public partial class PlaylistPanelView : UserControl
    {
        public PlaylistPanelView()
        {
            // The DataContext is the RegressionTestPanelViewModel the docking host's template hands it.
            InitializeComponent();
        }

        /// <summary>
        /// Clears the selected playlist item when the list loses focus. The ListView's DataContext
        /// must be a RegressionTestViewModel, or the cast throws.
        /// </summary>
        private void PlaylistItemsLostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            var selSender = (ListView)sender;
            var vm = (RegressionTestViewModel)selSender.DataContext;
            vm.SelectedPlaylistItem = null;
        }
    }


}
