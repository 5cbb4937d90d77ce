using System.Windows.Controls;
using System.Windows.Input;
using QuasaRia.Core.IoC;
using QuasaRia.UI.WPF.ViewModels.Schema;

namespace QuasaRia.UI.WPF.Views.Schema
{
    /// <summary>
    /// Interaction logic for ManageHiddenDimensionsView.xaml
    /// </summary>
    public partial class ManageHiddenDimensionsView : UserControl
    {
        public ManageAvailableDimensionsViewModel ViewModel { get; private set; }

        public ManageHiddenDimensionsView()
        {
            InitializeComponent();

            ViewModel = IocContainer.Instance.Get<ManageAvailableDimensionsViewModel>();
            DataContext = ViewModel;
        }

        private void ReportDimensionDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Both double-click handlers act on the current selection in the view model, not on
            // the item under the mouse.
            ViewModel.HideSelectedAvailableDimension();
        }

        private void HiddenDimensionDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ViewModel.UnhideSelectedHiddenDimension();
        }
    }
}
