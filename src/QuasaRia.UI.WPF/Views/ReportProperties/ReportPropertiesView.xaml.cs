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
            // registration. SetReport fills it after this view is made, without change notices, so
            // the bindings read the view model once the view is shown.
            ViewModel = IocContainer.Instance.Get<ReportPropertiesViewModel>();
            Loaded += (sender, e) => DataContext = ViewModel;
        }
    }
}
