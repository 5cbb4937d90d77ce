using System.Windows.Controls;
using QuasaRia.Core.Reports.Olap;

namespace QuasaRia.UI.WPF.Views.RowsAndColumns
{
    public partial class RowsAndColumnsView : UserControl
    {
        public RowsAndColumnsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Forwards the report to the embedded pivot view. This view holds no report itself.
        /// </summary>
        public void SetReport(OlapReport report)
        {
            pivotView.SetReport(report);
        }
    }
}
