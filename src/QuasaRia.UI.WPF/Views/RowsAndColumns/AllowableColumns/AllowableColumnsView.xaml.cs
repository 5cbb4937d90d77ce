/*
 * Code-behind for the allowable columns view; it only loads the XAML layout.
 */
using System.Windows.Controls;

namespace QuasaRia.UI.WPF.Views.RowsAndColumns.AllowableColumns
{
    public partial class AllowableColumnsView : UserControl
    {

        public AllowableColumnsView()
        {
            InitializeComponent();
        }
    }
}
