/*
 * Code-behind for a calculation editor control. Whenever its data context becomes a
 * HierarchyCalculationViewModel, it puts keyboard focus on the name field if the name is empty,
 * and on the expression field otherwise.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using QuasaRia.UI.WPF.ViewModels.Calculations;

namespace QuasaRia.UI.WPF.Views.Calculations
{
	/// <summary>
	/// Interaction logic for HierarchyCalculationView.xaml
	/// </summary>
	public partial class HierarchyCalculationView : UserControl
	{
		public HierarchyCalculationViewModel ViewModel { get; private set; }

		public HierarchyCalculationView()
		{
			InitializeComponent();
		}

		private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			HierarchyCalculationViewModel vm = DataContext as HierarchyCalculationViewModel;
			// A data context of any other type, or null, leaves focus unchanged.
			if (vm != null)
			{
				if (String.IsNullOrEmpty(vm.Name))
				{
					calculatedMemberView.FocusOnName();
				}
				else
				{
					calculatedMemberView.FocusOnExpression();
				}
			}
		}
	}
}
