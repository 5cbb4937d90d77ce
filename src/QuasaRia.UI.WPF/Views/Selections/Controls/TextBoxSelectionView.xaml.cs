using System.Windows;
using System.Windows.Controls;
using QuasaRia.UI.WPF.ViewModels.Selections.ControlTypes;

namespace QuasaRia.UI.WPF.Views.Selections.Controls
{
    /// <summary>
    /// Interaction logic for TextBoxSelectionView.xaml
    /// </summary>
    public partial class TextBoxSelectionView : UserControl
    {
        public TextBoxSelectionView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Marks the view model as focused while the user is typing, so it can tell editing apart
        /// from idle. Non-matching data contexts are ignored.
        /// </summary>
        private void OnSelectionGotFocus(object sender, RoutedEventArgs e)
        {
            var vm = ViewModelFromTextBox(sender);
            if (vm != null)
            {
                vm.IsFocused = true;
            }
        }

        /// <summary>
        /// Clears focus first and then ends the edit, so the expression is finished with IsFocused
        /// already false.
        /// </summary>
        private void OnSelectionLostFocus(object sender, RoutedEventArgs e)
        {
            var vm = ViewModelFromTextBox(sender);
            if (vm != null)
            {
                vm.IsFocused = false;
                vm.FinishedEditingExpression();
            }
        }

        /// <summary>
        /// Returns null when the text box is bound to anything other than a
        /// TextBoxSelectionViewModel, and both focus handlers skip that case. The cast to TextBox
        /// means these handlers may only be attached to text boxes.
        /// </summary>
        private static TextBoxSelectionViewModel ViewModelFromTextBox(object sender)
        {
            TextBoxSelectionViewModel vm = null;
            var txtBox = (TextBox)sender;
            if (txtBox.DataContext is TextBoxSelectionViewModel)
            {
                vm = (TextBoxSelectionViewModel)txtBox.DataContext;
            }

            return vm;
        }
    }
}
