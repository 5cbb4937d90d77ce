/*
 * Code-behind for the column order view, doing nothing beyond loading its XAML.
 */
using System.Windows.Controls;

namespace QuasaRia.UI.WPF.Views.RowsAndColumns.ColumnOrder
{
    public partial class ColumnOrderView : UserControl
    {

        public ColumnOrderView()
        {
            InitializeComponent();
        }
    }
}
