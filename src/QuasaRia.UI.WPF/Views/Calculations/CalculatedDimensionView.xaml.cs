/*
 * Editor code-behind for one calculated dimension. Each text or selection change in the expression
 * box copies its caret position into the bound CalculatedDimensionViewModel. A double-click on the
 * parser feedback selects the error position that view model reports and focuses the expression.
 */
using QuasaRia.UI.WPF.ViewModels.Calculations;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QuasaRia.UI.WPF.Views.Calculations
{
	/// <summary>
	/// Interaction logic for CalculatedDimensionView.xaml
	/// </summary>
	public partial class CalculatedDimensionView : UserControl
	{
		public CalculatedDimensionView()
		{
			this.InitializeComponent();
		}

        public void FocusOnName()
        {
            // Queued at Input priority instead of called directly, so focus moves after the
            // current event handling finishes.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                txtName.Focus();
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        private void txtExpression_SelectionChanged(object sender, RoutedEventArgs e)
        {
            UpdateCaratIndex(sender);
        }

        private void txtExpression_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateCaratIndex(sender);
        }

        private void UpdateCaratIndex(object sender)
        {
            if (DataContext != null)
            {
                var txtBox = (TextBox)sender;
                var index = txtBox.CaretIndex;
                var calc = (CalculatedDimensionViewModel)DataContext;
                // While SelectedCalcChangeUIUpdating is true, a caret at 0 is not written, so the
                // view model keeps its earlier index.
                if (index > 0 || !calc.SelectedCalcChangeUIUpdating)
                {
                    calc.CaretIndex = index;
                }
            }
        }

        private void txtParserFeedback_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if(DataContext is CalculatedDimensionViewModel calc && calc.HasValidationErrorLocation)
            {
                // The start is clamped into the text: an error at 12 in an 8-character expression
                // starts the selection at 8. The length formula gives only 0 or 1.
                txtExpression.SelectionStart = Math.Max(Math.Min(calc.ExpressionValidationErrorLocation.Value.Item1, txtExpression.Text.Length), 0);
                txtExpression.SelectionLength = Math.Max(Math.Min(calc.ExpressionValidationErrorLocation.Value.Item2 - txtExpression.SelectionStart + 1, 1), 0);
                txtExpression.Focus();
            }
        }
	}
}
