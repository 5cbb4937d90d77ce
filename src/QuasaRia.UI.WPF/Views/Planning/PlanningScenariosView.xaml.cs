/*
 * Lists planning scenarios through a view model that each view instance creates for itself and
 * sets as its data context after loading the XAML.
 */
using System.Windows.Controls;
using System.Windows;
using QuasaRia.UI.WPF.ViewModels.Planning;

namespace QuasaRia.UI.WPF.Views.Planning
{
    /// <summary>
    /// Interaction logic for PlanningScenariosView.xaml
    /// </summary>
    public partial class PlanningScenariosView : UserControl
    {
        public PlanningScenariosViewModel ViewModel { get; } = new PlanningScenariosViewModel();

        public PlanningScenariosView()
        {
            InitializeComponent();

            DataContext = ViewModel;
        }
    }
}
