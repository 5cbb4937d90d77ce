/*
 * Code-behind that only loads the drill-through-to-report XAML and sets no data context itself, so
 * any view model must come from the host.
 */
using System.Windows.Controls;

namespace QuasaRia.UI.WPF.Views.DrillThroughs
{
    /// <summary>
    /// Interaction logic for DrillThroughToReportView.xaml
    /// </summary>
    public partial class DrillThroughToReportView : UserControl
    {
        public DrillThroughToReportView()
        {
            InitializeComponent();
        }
    }
}
