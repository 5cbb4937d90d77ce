/*
 * Code-behind for the drill-through collection control; after building the XAML, the constructor
 * resolves DrillThroughCollectionViewModel from the shared IoC container and makes it the data
 * context.
 */
using QuasaRia.UI.WPF.ViewModels.DrillThroughs;
using System.Windows.Controls;
using QuasaRia.Core.IoC;

namespace QuasaRia.UI.WPF.Views.DrillThroughs
{
    /// <summary>
    /// Interaction logic for DrillThroughCollectionView.xaml
    /// </summary>
    public partial class DrillThroughCollectionView : UserControl
    {
        /// <summary>
        /// Privately set, so outside code can read the bound instance but cannot replace it.
        /// </summary>
        public DrillThroughCollectionViewModel ViewModel { get; private set; }

        public DrillThroughCollectionView()
        {
            InitializeComponent();

            ViewModel = IocContainer.Instance.Get<DrillThroughCollectionViewModel>();
            DataContext = ViewModel;
        }
    }
}
