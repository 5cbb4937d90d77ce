/*
 * Code-behind for hierarchy-level formatting; after building the XAML, the constructor resolves
 * HierarchyLevelFormattingViewModel from the shared IoC container and sets it as DataContext.
 */
using QuasaRia.UI.WPF.ViewModels.Formatting.Rows.Hierarchies;
using System.Windows.Controls;
using QuasaRia.Core.IoC;

namespace QuasaRia.UI.WPF.Views.Formatting.Hierarchies
{
    /// <summary>
    /// Interaction logic for HierarchyLevelFormattingView.xaml
    /// </summary>
    public partial class HierarchyLevelFormattingView : UserControl
    {
        public HierarchyLevelFormattingViewModel ViewModel { get; private set; }

        public HierarchyLevelFormattingView()
        {
            InitializeComponent();

            ViewModel = IocContainer.Instance.Get<HierarchyLevelFormattingViewModel>();
            DataContext = ViewModel;
        }
    }
}
