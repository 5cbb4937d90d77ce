using QuasaRia.UI.WPF.ViewModels.Library.Changes;
using System.Windows.Controls;

namespace QuasaRia.UI.WPF.Views.Library
{
    /// <summary>
    /// Interaction logic for ChangedLibraryObjectsView.xaml
    /// </summary>
    public partial class ChangedLibraryObjectsView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ChangedLibraryObjectsView"/> class.
        /// </summary>
        public ChangedLibraryObjectsView()
        {
            InitializeComponent();
            // The view model is created per view instance, not taken from the IoC container.
            this.DataContext = ViewModel;
        }

        /// <summary>
        /// Gets the view model.
        /// </summary>
        public ChangedLibraryObjectsViewModel ViewModel { get; } = new ChangedLibraryObjectsViewModel();
    }
}
