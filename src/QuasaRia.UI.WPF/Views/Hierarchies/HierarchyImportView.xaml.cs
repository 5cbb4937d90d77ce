/*
 * Code-behind that resolves its import view model from the IoC container, makes it the data
 * context, and moves keyboard focus to the dimensions list once the control has loaded.
 */
using System.Windows;
using System.Windows.Controls;
using QuasaRia.Core.IoC;
using QuasaRia.UI.WPF.ViewModels.Hierarchies.Import;

namespace QuasaRia.UI.WPF.Views.Hierarchies
{
    public partial class HierarchyImportView : UserControl
    {
        public HierarchyImportView()
        {
            InitializeComponent();
            ViewModel = IocContainer.Instance.Get<HierarchyImportViewModel>();
            DataContext = ViewModel;
            Loaded += UserControl_Loaded;
        }

        public HierarchyImportViewModel ViewModel { get; private set; }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            lvDimensions.Focus();
        }
    }
}
