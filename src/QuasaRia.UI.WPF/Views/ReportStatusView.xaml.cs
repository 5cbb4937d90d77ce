using System.Windows;
using System.Windows.Controls;
using QuasaRia.UI.WPF.ViewModels;

namespace QuasaRia.UI.WPF.Views
{
    /// <summary>
    /// Interaction logic for ReportStatusView.xaml
    /// </summary>
    public partial class ReportStatusView : UserControl
    {
        public ReportStatusViewModel ViewModel { get; private set; }

        public ReportStatusView()
        {
            InitializeComponent();

            // Each view builds its own view model and binds it as the data context once loaded:
            // RefreshStatistics fills it after this view is made, and the pass durations raise no
            // change notices.
            ViewModel = new ReportStatusViewModel();
            Loaded += (sender, e) => DataContext = ViewModel;
        }
    }
}
