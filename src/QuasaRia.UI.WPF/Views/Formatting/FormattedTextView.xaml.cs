using System.Windows.Controls;

namespace QuasaRia.UI.WPF.Views.Formatting
{
    /// <summary>
    /// Interaction logic for FormattedTextView.xaml
    /// </summary>
    public partial class FormattedTextView : UserControl
    {
        /// <summary>
        /// Only loads the markup; all state comes from the inherited DataContext.
        /// </summary>
        public FormattedTextView()
        {
            InitializeComponent();
        }
    }
}
