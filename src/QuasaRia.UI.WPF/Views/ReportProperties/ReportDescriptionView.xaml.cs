/*
 * Shows a report description through a view model this view creates, and opens hyperlinks in it
 * with the system's default handler.
 */
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Navigation;
using QuasaRia.Core.IoC;
using QuasaRia.UI.WPF.ViewModels.ReportProperties;

namespace QuasaRia.UI.WPF.Views.ReportProperties
{
    /// <summary>
    /// Interaction logic for ReportDescriptionView.xaml
    /// </summary>
    public partial class ReportDescriptionView : UserControl
    {
        public ReportDescriptionViewModel ViewModel { get; } = new ReportDescriptionViewModel();

        public ReportDescriptionView()
        {
            InitializeComponent();

            DataContext = ViewModel;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The URI is handed to the shell as is, so its scheme decides which program opens it.
            Process.Start(e.Uri.ToString());
        }
    }
}
