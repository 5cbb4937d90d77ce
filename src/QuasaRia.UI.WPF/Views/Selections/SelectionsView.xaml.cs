/*
 * Code-behind for the selections control. The ViewModel setter keeps DataContext in step with the
 * view model, and a size-change handler tells the view model whether the control is currently
 * landscape.
 */
using System.Windows.Controls;
using System.Windows;
using QuasaRia.UI.WPF.Views.Repository;
using QuasaRia.UI.WPF.ViewModels.Repository;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.UI.WPF.ViewModels.Selections;

namespace QuasaRia.UI.WPF.Views.Selections
{
    /// <summary>
    /// Interaction logic for SelectionsView.xaml
    /// </summary>
    public partial class SelectionsView : UserControl
    {
        SelectionsViewModel viewModel;

        public SelectionsViewModel ViewModel
        {
            get { return viewModel; }
            set
            {
                // Assigning the same instance again is ignored, so DataContext is only reset on a
                // real change.
                if (value != viewModel)
                {
                    viewModel = value;
                    DataContext = viewModel;
                }
            }
        }

        public SelectionsView()
        {
            InitializeComponent();
        }

        void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Size changes before a view model is set are dropped, so the flag is first set on the
            // next resize after that.
            if (ViewModel != null)
            {
                // Landscape means wider than tall: 800 wide by 600 high gives true, while a square
                // control counts as portrait.
                ViewModel.IsLandscape = this.ActualHeight < this.ActualWidth;
            }
        }
    }
}
