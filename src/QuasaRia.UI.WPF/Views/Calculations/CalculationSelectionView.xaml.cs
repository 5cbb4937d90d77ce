/*
 * Two-list picker for calculated members, backed by a CalculationSelectionViewModel that the view
 * resolves from the IoC container. Double-clicking the available list asks the view model to
 * select members, and double-clicking the chosen list asks it to unselect them. Each list hands
 * its current selection to the view model.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.UI.WPF.ViewModels.Calculations;

namespace QuasaRia.UI.WPF.Views.Calculations
{
	/// <summary>
	/// Interaction logic for CalculationSelectionView.xaml
	/// </summary>
	public partial class CalculationSelectionView : UserControl
	{
        public CalculationSelectionViewModel ViewModel { get; private set; }

        public CalculationSelectionView()
		{
			this.InitializeComponent();

            ViewModel = IocContainer.Instance.Get<CalculationSelectionViewModel>();
            DataContext = ViewModel;
        }

        private void AvailableCalculationDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ViewModel.SelectCalculations();
        }

        private void ChosenCalculationDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ViewModel.UnselectCalculations();
        }

        private void AvailableListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Cast is lazy over the live SelectedItems, so the view model sees the selection as it
            // is when it enumerates. Any item that is not a CalculatedMember throws at that point.
            ViewModel.SelectedAvailable = ((ListView)sender).SelectedItems.Cast<CalculatedMember>();
        }

        private void ChosenListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ViewModel.SelectedChosen = ((ListView)sender).SelectedItems.Cast<CalculatedMember>();
        }
    }
}
