/*
 * Code-behind for the expression editor used inside calculation views. It copies the expression
 * box's caret position into the bound CalculationBuilderViewModel on text and selection changes.
 * It hides itself while it has no DataContext. A double-click on the parser feedback selects the
 * reported error position and focuses the expression.
 */
using QuasaRia.UI.WPF.ViewModels.Calculations;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QuasaRia.UI.WPF.Views.Calculations
{
	/// <summary>
	/// Interaction logic for CalculationBuilderView.xaml
	/// </summary>
	public partial class CalculationBuilderView : UserControl
	{
		public CalculationBuilderView()
		{
			this.InitializeComponent();
		}

        public void FocusOnExpression()
        {
            // Queued at Input priority, so focus moves after the current event handling completes.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                txtExpression.Focus();
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        private void ExpressionSelectionChanged(object sender, RoutedEventArgs e)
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
                var calc = (CalculationBuilderViewModel)DataContext;
                // While SelectedCalcChangeUIUpdating is true, a caret at 0 is not written, so the
                // view model's earlier index stays.
                if (index > 0 || !calc.SelectedCalcChangeUIUpdating)
                {
                    calc.CaretIndex = index;
                }
            }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Without a view model the editor has nothing to show, so it takes no layout space.
            Visibility = DataContext == null ? Visibility.Collapsed : Visibility.Visible;
        }
        private void txtParserFeedback_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (DataContext is CalculationBuilderViewModel calc && calc.HasValidationErrorLocation)
            {
                // The start is clamped to 0 through the text length: location (20, 25) in a
                // 15-character expression starts at 15. The length is the span from the start to
                // the end position, capped at 1, so at most one character is selected.
                txtExpression.SelectionStart = Math.Max(Math.Min(calc.ExpressionValidationErrorLocation.Value.Item1, txtExpression.Text.Length), 0);
                txtExpression.SelectionLength = Math.Max(Math.Min(calc.ExpressionValidationErrorLocation.Value.Item2 - txtExpression.SelectionStart + 1, 1), 0);
                txtExpression.Focus();
            }
        }
    }
}
