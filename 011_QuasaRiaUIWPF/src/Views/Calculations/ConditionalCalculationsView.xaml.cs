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

            Loaded += UserControl_Loaded;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus goes to the conditions list on load so keyboard input, such as Delete, goes
            // straight to it.
            lvConditions.Focus();
        }
    }
}
