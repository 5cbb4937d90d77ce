/*
 * Hosts the report title expression editor. The constructor taking a report gets the view model
 * from the IoC container, hands it the report and makes it the DataContext. Handlers keep the view
 * model's CaretIndex in step with the text box and pass picked dimensions, macros and combo box
 * choices to it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using QuasaRia.Core.IoC;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.UI.WPF.ViewModels.Generic;
using QuasaRia.UI.WPF.ViewModels.ReportTitle;

namespace QuasaRia.UI.WPF.Views.ReportTitle
{
    public partial class EditReportTitleView : UserControl
    {
        public EditReportTitleViewModel ViewModel { get; private set; }
        
         
        public EditReportTitleView()
        {
            InitializeComponent();
            // Window sizing is done on Loaded because the parent window is found only once the
            // control sits in a window.
            Loaded += UserControl_Loaded;
        }
        public EditReportTitleView(OlapReport report) : this()
        {
            ViewModel = IocContainer.Instance.Get<EditReportTitleViewModel>();
            ViewModel.SetReport(report);
            DataContext = ViewModel;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            var window = Window.GetWindow(this);
            // The window's height follows the content and resizing is turned off, so the window
            // fits the editor.
            window.SizeToContent = SizeToContent.Height;
            window.ResizeMode = ResizeMode.NoResize;
            txtExpression.Focus();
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
                var textBox = (TextBox)sender;
                var caratIndex = textBox.CaretIndex;
                // A caret at 0 is not copied, so the view model keeps its previous position when
                // the caret moves to the start of the text.
                if (caratIndex > 0)
                {
                    ViewModel.CaretIndex = caratIndex;
                }
            }
        }       

        private void AddSelectedDimension(object sender, MouseButtonEventArgs e)
        {
           ViewModel.AddSelectedDimension();
        }

        private void AddSelectedMethod(object sender, MouseButtonEventArgs e)
        {
            var item = (TreeViewItem)sender;
            // Only a selected item without children inserts text, so nodes that group other
            // entries do nothing when clicked.
            if (item.IsSelected && !item.HasItems)
            {
                var method = (ParameterisingTextMacro) item.Header;
                ViewModel.InsertAtCaret(method.InsertionText.ToString());
            }
        }

        private void SetSelectedMethod(object sender, RoutedEventArgs e)
        {
            var menuItem = ((MenuItem) sender);
            var method = (ParameterisingTextMacro)menuItem.Header;
            // Unlike a tree pick, a menu pick replaces the whole expression. The caret then moves
            // to the end of the text and that index is copied into the view model.
            ViewModel.Expression = method.InsertionText.ToString();
            txtExpression.CaretIndex = ViewModel.Expression.Length;
            ViewModel.CaretIndex = txtExpression.CaretIndex;
            splitButton.IsPopupOpen = false;
            txtExpression.Focus();
        }

        /// <summary>
        /// Removing the handler before adding it keeps a single subscription even when Loaded fires
        /// again as the combo box re-enters the visual tree.
        /// </summary>
        private void ComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            ((ComboBox)sender).DropDownClosed -= OnDropDownClosed;
            ((ComboBox)sender).DropDownClosed += OnDropDownClosed;
        }

        private void OnDropDownClosed(object sender, System.EventArgs e)
        {
            var cbo = (ComboBox)sender;
            ViewModel.AddToCommand.Execute(cbo.SelectedItem);
            // The combo box returns to its first entry after each close, and that entry is what
            // AddToCommand receives if the next drop-down closes without a new choice.
            cbo.SelectedIndex = 0;
        }
    }
}
