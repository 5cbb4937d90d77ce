using System.Windows.Controls;

namespace QuasaRia.UI.WPF.Views.NewReport
{
    /// <summary>
    /// Interaction logic for SelectSchemaView.xaml
    /// </summary>
    public partial class SelectSchemaView : UserControl
    {
        public SelectSchemaView()
        {
            InitializeComponent();
        }
    }
}
