/*
 * Shows a list of validation messages inside a hosting window. The constructor that takes the
 * messages binds a new view model and raises the minimum height with the message count. When the
 * list loads, its columns are auto-sized, and the host window is widened if they need more than
 * MinWidth. A double-click passes the clicked message to the view model. IsWindowGeometryCaptured
 * always reports false.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

using QuasaRia.Core.IoC;
using QuasaRia.UI.WPF.Dialogs;
using QuasaRia.UI.WPF.ViewModels.Validation;
using QuasaRia.Core.Validation;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.Helpers.Controls.ListViews;

namespace QuasaRia.UI.WPF.Views.Validation
{
    /// <summary>
    /// Interaction logic for ValidationMessagesView.xaml
    /// </summary>
    public partial class ValidationMessagesView : UserControl, IIsWindowGeometryCaptured
    {
        public ValidationMessagesViewModel ViewModel { get; private set; }
        public bool IsWindowGeometryCaptured => false;

        public ValidationMessagesView()
        {
            InitializeComponent();
        }

        public ValidationMessagesView(IEnumerable<ValidationMessage> validationMessages) : this()
        {
            ViewModel = new ValidationMessagesViewModel(validationMessages);
            // The following line adds 16 px to MinHeight for each message beyond the first, capped
            // at 10 lines. For example, 5 messages add 64 px and 30 add 160 px, while an empty
            // list lowers it by 16 px.
            DataContext = ViewModel;

            //  Set a starting height - each line of text is 16 px height
            this.MinHeight += Math.Min(validationMessages.Count() - 1, 10) * 16;
        }

        private void ListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // OriginalSource is the element actually hit, and its DataContext is the row's item. A
            // click on an element not bound to a ValidationMessage does nothing.
            if (((FrameworkElement)e.OriginalSource).DataContext is ValidationMessage validationMessage)
            {
                ViewModel.NotifySelectionExternally(validationMessage);
            }
        }

        private void ListView_Loaded(object sender, RoutedEventArgs e)
        {
            var listView = sender as ListView;

            var columnWidths = ListViewColumnSizingHelper.AutoSizeColumns(listView);
            var totalWidth = columnWidths.Sum();
            // The window is widened only when the auto-sized columns together exceed MinWidth, and
            // it grows by that excess.
            if (totalWidth > MinWidth)
            {
                var window = FindParentWindow(e.OriginalSource as DependencyObject);

                if (window != null)
                {
                    // The screen used for the cap is found from the application's main window, not
                    // from the window hosting this list.
                    var windowInteropHelper = new WindowInteropHelper(System.Windows.Application.Current.MainWindow);
                    // Find the screen for show
                    var screen = System.Windows.Forms.Screen.FromHandle(windowInteropHelper.Handle);

                    // For example, with a 600 px window, MinWidth 500 and 900 px of columns, 600 +
                    // 400 gives 1000. The cap on a 1920 px working area is 1440, so the width
                    // becomes 1000.
                    window.Width = Math.Min(window.Width + (totalWidth - MinWidth), (screen.WorkingArea.Width) * .75);
                }
            }
        }

        /// <summary>
        /// Walks up the visual tree until it reaches a Window, returning null when the start is
        /// null or no ancestor is a Window.
        /// </summary>
        private Window FindParentWindow(DependencyObject dep)
        {
            while (dep != null && !(dep is System.Windows.Window))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }
            return dep as System.Windows.Window;
        }
    }
}
