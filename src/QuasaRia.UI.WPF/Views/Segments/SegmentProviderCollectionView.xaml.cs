using System.Windows;
using System.Windows.Controls;
using QuasaRia.Core.IoC;
using QuasaRia.UI.WPF.ViewModels.Segments;

namespace QuasaRia.UI.WPF.Views.Segments
{
    /// <summary>
    /// Interaction logic for SegmentProviderCollectionView.xaml
    /// </summary>
    public partial class SegmentProviderCollectionView : UserControl
    {
        public SegmentProviderCollectionView()
        {
            InitializeComponent();
            // The view fetches its own view model from the container, so any DataContext set from
            // outside is replaced here.
            DataContext = IocContainer.Instance.Get<SegmentProviderCollectionViewModel>();
        }

        // This is a bit of an ugly hack, and depending on it can be confusing for someone later.
        // However it seems to be more robust than OnPropertyChanged during startup which seemed
        // to struggle at times selecting the last tab.
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Forces the first tab to be selected once the view has loaded, whatever was selected
            // during startup.
            tabs.SelectedIndex = 0;
        }
    }
}
