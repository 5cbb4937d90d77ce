/*
 * Code-behind for a user control that only loads its XAML and sets no data context of its own.
 */
using System.Windows.Controls;

namespace QuasaRia.UI.WPF.Views.Selections
{
    /// <summary>
    /// Interaction logic for CompoundSelectionView.xaml
    /// </summary>
    public partial class CompoundSelectionView : UserControl
    {
        public CompoundSelectionView()
        {
            InitializeComponent();
        }
    }
}
