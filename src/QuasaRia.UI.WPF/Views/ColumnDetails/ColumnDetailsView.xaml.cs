/*
 * Shows column details, binding to a view model resolved from the container when the property is
 * initialised and then used as the DataContext.
 */
using System.Windows.Controls;
using QuasaRia.Core.IoC;
using QuasaRia.UI.WPF.ViewModels.ColumnDetails;

namespace QuasaRia.UI.WPF.Views.ColumnDetails
{
    /// <summary>
    /// Interaction logic for ColumnDetailsView.xaml
    /// </summary>
    public partial class ColumnDetailsView : UserControl
    {
        #region Public Properties

        /// <summary>
        /// The initializer runs before the constructor, so DataContext gets this same instance.
        /// </summary>
        public ColumnDetailsViewModel ViewModel { get; } = IocContainer.Instance.Get<ColumnDetailsViewModel>();

        #endregion

        #region Constructor
        public ColumnDetailsView()
        {
            InitializeComponent();
            DataContext = ViewModel;
        }
        #endregion //Constructor

    }
}
