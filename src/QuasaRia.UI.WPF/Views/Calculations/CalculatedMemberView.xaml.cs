/*
 * Editor code-behind for one calculated member. Every text or selection change in the expression
 * box writes its caret position into the bound CalculatedMemberViewModel. Two methods let a parent
 * move focus to the name box or, through the embedded builder view, to the expression.
 */
using QuasaRia.UI.WPF.ViewModels.Calculations;
using System;
using System.Windows.Controls;

namespace QuasaRia.UI.WPF.Views.Calculations
{
	/// <summary>
	/// Interaction logic for CalculatedMemberView.xaml
	/// </summary>
	public partial class CalculatedMemberView : UserControl
	{
		public CalculatedMemberView()
		{
			this.InitializeComponent();
		}

        public void FocusOnName()
        {
            // Queued at Input priority so focus moves after the current event handling finishes.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                txtName.Focus();
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        public void FocusOnExpression()
        {
            calculationBuilderView.FocusOnExpression();
        }

        private void ExpressionSelectionChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            UpdateCaratIndex(sender);
        }

        private void ExpressionTextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateCaratIndex(sender);
        }

        private void UpdateCaratIndex(object sender)
        {
            if (DataContext != null)
            {
                var txtBox = (TextBox)sender;
                var index = txtBox.CaretIndex;
                var calc = (CalculatedMemberViewModel)DataContext;
                // Unlike the builder view, this always writes the caret, including a caret at 0.
                calc.CaretIndex = index;
            }
        }
    }
}
