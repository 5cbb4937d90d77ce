/*
 * Hosts the report dimension security panel, binding to a view model that the view creates itself.
 */
namespace QuasaRia.UI.WPF.Views.DimensionSecurity
{
    using QuasaRia.UI.WPF.ViewModels.DimensionSecurity;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ReportDimensionSecurityView.xaml
    /// </summary>
    public partial class ReportDimensionSecurityView : UserControl
    {
        /// <summary>
        /// This is a public field, so code outside the view could replace it after construction,
        /// but DataContext would still point to the original instance.
        /// </summary>
        public ReportDimensionSecurityViewModel ViewModel = new ReportDimensionSecurityViewModel();
        public ReportDimensionSecurityView()
        {
            InitializeComponent();
            DataContext = ViewModel;
        }
    }
}
