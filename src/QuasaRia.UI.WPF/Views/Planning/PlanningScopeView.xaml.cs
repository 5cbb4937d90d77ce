/*
 * Shows one planning scope, whose view model is handed in from outside through ViewModel rather
 * than created here.
 */
using System.Windows.Controls;
using QuasaRia.UI.WPF.ViewModels.Planning;

namespace QuasaRia.UI.WPF.Views.Planning
{
    /// <summary>
    /// Interaction logic for PlanningScopeView.xaml
    /// </summary>
    public partial class PlanningScopeView : UserControl
    {
        private PlanningScopeViewModel viewModel;
        public PlanningScopeViewModel ViewModel
        {
            get => viewModel;
            set
            {
                viewModel = value;
                // Setting DataContext in the setter keeps bindings on whichever model was last
                // assigned; until the first assignment the view keeps any inherited context.
                DataContext = viewModel;
            }
        }

        public PlanningScopeView()
        {
            InitializeComponent();
        }
    }
}
