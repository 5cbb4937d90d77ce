/*
 * Lists planning scopes through a view model that each view instance creates for itself and sets
 * as its data context after loading the XAML.
 */
using System.Windows.Controls;
using System.Windows;
using QuasaRia.UI.WPF.ViewModels.Planning;

namespace QuasaRia.UI.WPF.Views.Planning
{
    /// <summary>
    /// Interaction logic for PlanningScopesView.xaml
    /// </summary>
    public partial class PlanningScopesView : UserControl
    {
        public PlanningScopesViewModel ViewModel { get; } = new PlanningScopesViewModel();

        public PlanningScopesView()
        {
            InitializeComponent();

            DataContext = ViewModel;
        }
    }
}
