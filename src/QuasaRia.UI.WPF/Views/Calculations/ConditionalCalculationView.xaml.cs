/*
 * Code-behind for a conditional calculation editor that collapses, taking no layout space,
 * whenever its DataContext is null.
 */
using System.Windows;
using System.Windows.Controls;

namespace QuasaRia.UI.WPF.Views.Calculations
{
    /// <summary>
    /// Interaction logic for ConditionalCalculationView.xaml
    /// </summary>
    public partial class ConditionalCalculationView : UserControl
	{
		public ConditionalCalculationView()
		{
			this.InitializeComponent();
		}

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Visibility = DataContext == null ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
