/*
 * Code-behind for a format editor that exposes its FormatViewModel as the Format dependency
 * property, so a parent can bind it in XAML.
 */
using QuasaRia.UI.WPF.ViewModels.Formatting;
using System.Windows;
using System.Windows.Controls;

namespace QuasaRia.UI.WPF.Views.Formatting
{
    /// <summary>
    /// Interaction logic for FormatView.xaml
    /// </summary>
    public partial class FormatView : UserControl
    {
        public FormatViewModel Format
        {
            get { return (FormatViewModel)GetValue(FormatProperty); }
            set { SetValue(FormatProperty, value); }
        }

        public FormatView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The default is null and no change callback is registered, so setting Format runs no code
        /// in this class.
        /// </summary>
        public static readonly DependencyProperty FormatProperty =
            DependencyProperty.Register("Format", typeof(FormatViewModel), typeof(FormatView), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));
    }
}
