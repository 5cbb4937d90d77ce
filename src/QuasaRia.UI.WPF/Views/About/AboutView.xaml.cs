/*
 * Sets up the About panel: the view resolves its view model from the container and opens each
 * hyperlink the user clicks.
 */
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Navigation;
using QuasaRia.Core.IoC;
using QuasaRia.UI.WPF.ViewModels.About;

namespace QuasaRia.UI.WPF.Views.About
{
    /// <summary>
    /// Interaction logic for AboutView.xaml
    /// </summary>
    public partial class AboutView : UserControl
    {
        #region Constructor
        public AboutView()
        {
            InitializeComponent();
            // The view model comes from the shared container rather than being created here, so
            // its lifetime depends on how the container registers it.
            DataContext = IocContainer.Instance.Get<AboutViewModel>();
        }
        #endregion //Constructor

        #region Event Handlers

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The link's absolute address is passed as the start target, so the system's default
            // handler opens it outside the application.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
        }
        #endregion //Event Handlers
    }
}
