using QuasaRia.UI.WPF.ViewModels.Calculations;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QuasaRia.UI.WPF.Views.Calculations
{
	/// <summary>
	/// Interaction logic for ConditionalCalculationsView.xaml
	/// </summary>
	public partial class ConditionalCalculationsView : UserControl
	{
		public ConditionalCalculationsView()
		{
			InitializeComponent();

            // Delete with no modifier raises ApplicationCommands.Delete wherever focus sits inside
            // this view.
            var kb = new KeyBinding(ApplicationCommands.Delete, Key.Delete, ModifierKeys.None);
            InputBindings.Add(kb);
            // The view handles it by deleting the selected conditions of the view model it is
            // given as DataContext.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete,
                                                   (o, e) => ViewModel.DeleteCalcsCommand.Execute(ViewModel.SelectedItems),
                                                   (o, e) => e.CanExecute = ViewModel.DeleteCalcsCommand.CanExecute(ViewModel.SelectedItems)));

            Loaded += UserControl_Loaded;
        }

        private ConditionalCalculationsViewModel ViewModel => (ConditionalCalculationsViewModel)DataContext;

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus goes to the conditions list on load so keyboard input, such as Delete, goes
            // straight to it.
            lvConditions.Focus();
        }

        private void lvConditions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The view model's delete commands act on these rows.
            ViewModel.SelectedItems.Clear();
            foreach (var item in lvConditions.SelectedItems.OfType<CalculationBuilderViewModel>())
            {
                ViewModel.SelectedItems.Add(item);
            }
        }
    }
}
