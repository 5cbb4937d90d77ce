/*
 * Code-behind for the drill-through-to-URL editor that relays UI gestures to the view model held
 * in DataContext. When a combo box's drop-down closes, its selected item goes to AddToCommand and
 * the box returns to its first entry. When the expression text box changes or its selection moves,
 * the caret position is copied to the view model's CaretIndex.
 */
using QuasaRia.UI.WPF.ViewModels.DrillThroughs;
using System;
using System.Windows;
using System.Windows.Controls;

namespace QuasaRia.UI.WPF.Views.DrillThroughs
{
    /// <summary>
    /// Interaction logic for DrillThroughToUrlView.xaml
    /// </summary>
    public partial class DrillThroughToUrlView : UserControl
    {
        public DrillThroughToUrlView()
        {
            InitializeComponent();
        }

        private DrillThroughToUrlViewModel ViewModel => (DrillThroughToUrlViewModel)DataContext;

        private void ComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            var comboBox = (ComboBox)sender;
            // Removing the handler before adding it keeps a single subscription even if Loaded
            // fires again, for example after the control is re-attached to the tree.
            comboBox.DropDownClosed -= OnDropDownClosed;
            comboBox.DropDownClosed += OnDropDownClosed;
        }

        private void OnDropDownClosed(object sender, EventArgs e)
        {
            var comboBox = (ComboBox)sender;
            ViewModel.AddToCommand.Execute(comboBox.SelectedItem);
            // The command runs on every close, whatever is selected, and the box then shows its
            // first item again.
            comboBox.SelectedIndex = 0;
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
                int caretIndex = ((TextBox)sender).CaretIndex;
                // A caret at position 0 is not passed on, so the view model keeps its previous
                // index when the caret moves to the very start.
                if (caretIndex > 0)
                {
                    ViewModel.CaretIndex = caretIndex;
                }
            }
        }
    }
}
