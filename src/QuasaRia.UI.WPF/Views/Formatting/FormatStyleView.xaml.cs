/*
 * Code-behind for a format-style editor. It receives its FormatStyleViewModel through the
 * FormatStyle dependency property, so a parent can bind it. Its list boxes keep the selected entry
 * in view, once when a list loads and again whenever the selection changes.
 */
using QuasaRia.UI.WPF.ViewModels.Formatting;
using System.Windows;
using System.Windows.Controls;

namespace QuasaRia.UI.WPF.Views.Formatting
{
    /// <summary>
    /// Interaction logic for FormatStyleView.xaml
    /// </summary>
    public partial class FormatStyleView : UserControl
    {
        public FormatStyleViewModel FormatStyle
        {
            get { return (FormatStyleViewModel)GetValue(FormatStyleProperty); }
            set { SetValue(FormatStyleProperty, value); }
        }

        public FormatStyleView()
        {
            this.InitializeComponent();
        }

        private void ListBoxLoaded(object sender, RoutedEventArgs e)
        {
            ListBox listBox = (ListBox)sender;
            // When a list loads with nothing selected, there is nothing to scroll to.
            object selectedItem = listBox.SelectedItem;
            if (selectedItem != null)
            {
                listBox.ScrollIntoView(selectedItem);
            }
        }

        private void ScrollIntoView(object sender, SelectionChangedEventArgs e)
        {
            // AddedItems is empty when the selection is only cleared, in which case the list is
            // not scrolled.
            if (e.AddedItems.Count > 0)
            {
                ListBox listBox = (ListBox)sender;
                listBox.ScrollIntoView(e.AddedItems[0]);
            }
        }

        private static PropertyChangedCallback formatStyleSetCallback = new PropertyChangedCallback((d, args) =>{});

        /// <summary>
        /// Registered with a null default, so FormatStyle stays null until it is set or bound.
        /// </summary>
        public static readonly DependencyProperty FormatStyleProperty =
            DependencyProperty.Register("FormatStyle", typeof(FormatStyleViewModel), typeof(FormatStyleView), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, formatStyleSetCallback));
    }
}
