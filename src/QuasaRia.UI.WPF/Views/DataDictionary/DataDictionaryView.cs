/*
 * Hosts the data dictionary panel, using a view model it creates directly rather than one taken
 * from the container.
 */
using QuasaRia.UI.WPF.ViewModels.DataDictionary;
using System.Windows.Controls;

namespace QuasaRia.UI.WPF.Views.DataDictionary
{
    /// <summary>
    /// Interaction logic for DataDictionaryView.xaml
    /// </summary>
    public partial class DataDictionaryView : UserControl
    {
        /// <summary>
        /// The initializer runs before the constructor, so DataContext gets this instance.
        /// </summary>
        public DataDictionaryViewModel ViewModel { get; } = new DataDictionaryViewModel();
        public DataDictionaryView()
        {
            InitializeComponent();
            DataContext = ViewModel;
        }
    }
}
