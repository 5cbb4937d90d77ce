using System.Windows.Controls;

namespace QuasaRia.UI.WPF.Views.Selections.Controls
{
    /// <summary>
    /// Interaction logic for RadioButtonSelectionView.xaml
    /// </summary>
    public partial class RadioButtonSelectionView : UserControl
    {
        public RadioButtonSelectionView()
        {
            InitializeComponent();
        }
    }
}
