/*
 * Code-behind for the conditional-format list, which creates no view model itself and instead
 * keeps its ViewModel property in step with whatever DataContext the host assigns.
 */
using QuasaRia.UI.WPF.ViewModels.Formatting.ConditionalFormatting;
using System.Windows.Controls;

namespace QuasaRia.UI.WPF.Views.Formatting
{
    /// <summary>
    /// Interaction logic for ConditionalFormatCollectionView.xaml
    /// </summary>
    public partial class ConditionalFormatCollectionView : UserControl
    {
        public ConditionalFormatCollectionViewModel ViewModel { get; private set; }

        public ConditionalFormatCollectionView()
        {
            InitializeComponent();

            DataContextChanged += this.OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // A DataContext of another type makes this cast throw, and a null DataContext leaves
            // ViewModel null.
            ViewModel = (ConditionalFormatCollectionViewModel)e.NewValue;
        }
    }
}
