using System.Windows.Controls;

namespace QuasaRia.UI.WPF.Views.Messages
{
    /// <summary>
    /// Interaction logic for MessagePanelView.xaml
    /// </summary>
    public partial class MessagePanelView : UserControl
    {
        public MessagePanelView()
        {
            // No code-behind logic; the data context comes from the parent.
            InitializeComponent();
        }
    }
}
