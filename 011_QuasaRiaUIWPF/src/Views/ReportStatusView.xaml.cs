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

            // Each view builds its own view model and binds it as the data context, so bindings in
            // the markup resolve against that instance.
            ViewModel = new ReportStatusViewModel();
            DataContext = ViewModel;
        }
    }
}
