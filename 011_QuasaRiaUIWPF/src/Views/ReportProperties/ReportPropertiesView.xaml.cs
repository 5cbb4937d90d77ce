using System.Windows.Controls;
using QuasaRia.Core.IoC;
using QuasaRia.UI.WPF.ViewModels.ReportProperties;

namespace QuasaRia.UI.WPF.Views.ReportProperties
{
    /// <summary>
    /// Interaction logic for ReportPropertiesView.xaml
    /// </summary>
    public partial class ReportPropertiesView : UserControl
    {
        public ReportPropertiesViewModel ViewModel { get; private set; }

        public ReportPropertiesView()
        {
            InitializeComponent();

            // Resolved from the container rather than constructed, so its dependencies come from
            // registration.
            ViewModel = IocContainer.Instance.Get<ReportPropertiesViewModel>();
            this.DataContext = ViewModel;
        }
    }
}
