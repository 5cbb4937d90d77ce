/*
 * Hosts a column heading editor for a report column. The three-argument constructor resolves the
 * view model, loads it with the report, column definition and member captions, and binds it. The
 * parameterless constructor leaves ViewModel null. Text box events keep the view model's caret
 * index in step with the expression box. Tree items and menu items feed macro text into the
 * expression, and combo box picks run AddToCommand. Once loaded, the host window sizes itself to
 * the content's height and stops resizing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Captions;
using QuasaRia.Core.Reports.Olap.Columns;
using ColumnDefinition = QuasaRia.Core.Reports.Olap.Columns.ColumnDefinition;
using QuasaRia.UI.WPF.ViewModels.ColumnHeadings;
using QuasaRia.UI.WPF.ViewModels.Generic;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.IoC;

namespace QuasaRia.UI.WPF.Views.ColumnHeadings
{
    /// <summary>
    /// Interaction logic for ColumnHeadingView.xaml
    /// </summary>
    public partial class ColumnHeadingView : UserControl
    {
        #region Constructor
        public ColumnHeadingView()
        {
            InitializeComponent();
            Loaded += UserControl_Loaded;
        }

        /// <summary>
        /// This calls this() first, so InitializeComponent and the Loaded hook run before the view
        /// model is set and bound.
        /// </summary>
        public ColumnHeadingView(OlapReport report, ColumnDefinition columnDefinition, Dictionary<OlapTuple, MemberCaption> memberCaptions) : this()
        {
            ViewModel = IocContainer.Instance.Get<ColumnHeadingViewModel>();
            ViewModel.SetReport(report, columnDefinition, memberCaptions);
            DataContext = ViewModel;
        }
        #endregion //Constructor

        #region ViewModel Property
        public ColumnHeadingViewModel ViewModel { get; private set; }
        #endregion //ViewModel

        #region Event Handlers

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The host window is changed so that it fits the editor's height and cannot be
            // resized.
            Window window = Window.GetWindow(this);
            window.SizeToContent = SizeToContent.Height;
            window.ResizeMode = ResizeMode.NoResize;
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
            // DataContext is only set by the three-argument constructor, so this check skips the
            // caret sync when ViewModel is null.
            if (DataContext != null)
            {
                int caret = ((TextBox)sender).CaretIndex;
                ViewModel.CaretIndex = caret;
            }
        }


        #region AddSelectedMethod

        private void AddSelectedMethod(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem tvi = (TreeViewItem)sender;

            // Only a selected leaf item inserts text, so items that group children are ignored.
            if (tvi.IsSelected && !tvi.HasItems)
            {
                ParameterisingTextMacro itemMacro = (ParameterisingTextMacro)tvi.Header;
                // The macro's text is inserted at the caret position that UpdateCaratIndex last
                // stored in the view model.
                ViewModel.InsertAtCaret(itemMacro.InsertionText.ToString());
            }
        }
        #endregion //AddSelectedMethod

        #region SetSelectedMethod

        private void SetSelectedMethod(object sender, RoutedEventArgs e)
        {
            ParameterisingTextMacro itemMacro = (ParameterisingTextMacro)((MenuItem)sender).Header;

            // Replace expression entirely
            ViewModel.Expression = itemMacro.InsertionText.ToString();

            // Move caret to end
            txtExpression.CaretIndex = ViewModel.Expression.Length;
            // The caret index is copied back to the view model so that later insertions start at
            // the end. For example, a 12-character expression puts the caret at 12.
            ViewModel.CaretIndex = txtExpression.CaretIndex;

            // Close popup
            splitButton.IsPopupOpen = false;

            // Focus expression
            txtExpression.Focus();
        }
        #endregion //SetSelectedMethod

        #region ComboBox_Loaded

        /// <summary>
        /// Removing the handler before adding it means repeated Loaded events leave exactly one
        /// handler attached.
        /// </summary>
        private void ComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            ((ComboBox)sender).DropDownClosed -= OnDropDownClosed;
            ((ComboBox)sender).DropDownClosed += OnDropDownClosed;
        }
        #endregion //ComboBox_Loaded

        #region OnDropDownClosed
        private void OnDropDownClosed(object sender, EventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            // The command receives whatever item is selected when the drop-down closes, including
            // the first entry if nothing else was picked.
            ViewModel.AddToCommand.Execute(comboBox.SelectedItem);

            // Reset the index back to the 0th position
            comboBox.SelectedIndex = 0;
        }
        #endregion //OnDropDownClosed

        #endregion //Event Handlers
    }
}
