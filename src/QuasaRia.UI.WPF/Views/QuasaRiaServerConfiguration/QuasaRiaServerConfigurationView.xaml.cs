/*
 * Code-behind for the server configuration screen; the constructor gets its
 * QuasaRiaServerConfigurationViewModel from the IoC container and exposes it both as DataContext
 * and as the privately set ViewModel property.
 */
using QuasaRia.UI.WPF.ViewModels.QuasaRiaServerConfiguration;
using System.Windows.Controls;
using QuasaRia.Core.IoC;

namespace QuasaRia.UI.WPF.Views.QuasaRiaServerConfiguration
{
    /// <summary>
    /// Interaction logic for QuasaRiaServerConfigurationView.xaml
    /// </summary>
    public partial class QuasaRiaServerConfigurationView : UserControl
    {
        public QuasaRiaServerConfigurationViewModel ViewModel { get; private set; }

        public QuasaRiaServerConfigurationView()
        {
            InitializeComponent();

            ViewModel = IocContainer.Instance.Get<QuasaRiaServerConfigurationViewModel>();
            DataContext = ViewModel;
        }
    }
}
