/*
 * Hosts the options screen and binds it to a view model resolved from the shared IoC container.
 */
using System.Windows.Controls;
using QuasaRia.Core.IoC;
using QuasaRia.UI.WPF.ViewModels.Options;

namespace QuasaRia.UI.WPF.Views.Options
{
    /// <summary>
    /// Interaction logic for OptionsView.xaml
    /// </summary>
    public partial class OptionsView : UserControl
    {
        public OptionsViewModel ViewModel { get; private set; }

        public OptionsView()
        {
            InitializeComponent();

            // The container supplies the instance, so its lifetime and dependencies follow how it
            // is registered there.
            ViewModel = IocContainer.Instance.Get<OptionsViewModel>();
            this.DataContext = ViewModel;
        }
    }
}
