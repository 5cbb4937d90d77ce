/*
 * Code-behind for the main formatting screen. It resolves FormattingViewModel from the IoC
 * container as its data context. On Loaded it focuses the formats element and scrolls the selected
 * column format into view. It also defines the attached property RegisterCommandBindings, through
 * which XAML can hand a CommandBindingCollection to any element; the change callback copies those
 * bindings into that element's own CommandBindings. A size handler widens or narrows the caption
 * column by the same amount the column-format list changes width.
 */
using QuasaRia.UI.WPF.ViewModels.Formatting;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QuasaRia.Core.IoC;

namespace QuasaRia.UI.WPF.Views.Formatting
{
    /// <summary>
    /// Interaction logic for FormattingView.xaml
    /// </summary>
    public partial class FormattingView : UserControl
    {
        public FormattingViewModel ViewModel { get; private set; }

        public FormattingView()
        {
            InitializeComponent();

            ViewModel = IocContainer.Instance.Get<FormattingViewModel>();
            DataContext = ViewModel;

            // Focus and ScrollIntoView need the control to be in the visual tree, which is only
            // the case once Loaded fires, not in the constructor.
            Loaded += UserControl_Loaded;
        }

        #region RegisterCommandBindingsProperty

        public static DependencyProperty RegisterCommandBindingsProperty = DependencyProperty.RegisterAttached("RegisterCommandBindings",
            typeof(CommandBindingCollection), typeof(FormattingView), new PropertyMetadata(null, new PropertyChangedCallback(OnRegisterCommandBindingChanged)));

        public static void SetRegisterCommandBindings(UIElement element, CommandBindingCollection value)
        {
            if (element != null)
            {
                element.SetValue(RegisterCommandBindingsProperty, value);
            }
        }
        public static CommandBindingCollection GetRegisterCommandBindings(UIElement element)
        {
            if (element == null)
            {
                return null;
            }
            return (CommandBindingCollection)element.GetValue(RegisterCommandBindingsProperty);
        }
        private static void OnRegisterCommandBindingChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            UIElement uIElement = sender as UIElement;
            if (uIElement != null)
            {
                CommandBindingCollection commandBindingCollection = e.NewValue as CommandBindingCollection;
                if (commandBindingCollection != null)
                {
                    // Bindings are only ever added here, so a later value joins the earlier
                    // bindings, and a null or non-collection value leaves the element unchanged.
                    uIElement.CommandBindings.AddRange(commandBindingCollection);
                }
            }
        }

        #endregion

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            tbFormats.Focus();

            if (lvColumnFormats.SelectedItem != null)
            {
                lvColumnFormats.ScrollIntoView(lvColumnFormats.SelectedItem);
            }
        }

        private void ColumnFormatsSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateColumnWidth(sender, e, columnFormatCaptionColumn);
        }

        private void UpdateColumnWidth(object sender, SizeChangedEventArgs e, GridViewColumn column)
        {
            if (e.WidthChanged)
            {
                // A previous width of 0 marks the first layout pass, where the difference would be
                // the list's whole width, so that pass is skipped.
                if (e.PreviousSize.Width > 0)
                {
                    // Example: the list grows from 500 to 600, so num is 100 and a 200-wide
                    // caption column becomes 300; a result of 0 or less is not applied.
                    double num = e.NewSize.Width - e.PreviousSize.Width;
                    double value = column.Width + num;
                    if (value > 0.0)
                    {
                        column.Width = value;
                    }
                }
            }
        }
    }
}
