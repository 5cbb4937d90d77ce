/*
 * Edits which dimensions run down and across a pivot report. A dimension tree sits beside two list
 * views, and each list's columns are resized when the matching view model collection property
 * changes. Double-clicking a dimension in the tree selects it where it already sits, or else adds
 * it to the down axis.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.UI.WPF.Helpers.Controls.ListViews;
using QuasaRia.UI.WPF.ViewModels.RowsAndColumns.Pivot;
using QuasaRia.UI.WPF.Views.Generic.Dimensions;

namespace QuasaRia.UI.WPF.Views.RowsAndColumns.Pivot
{
    public partial class PivotView : UserControl
    {

        public PivotViewModel ViewModel
        {
            get => (PivotViewModel)DataContext;
            set
            {
                // Only a different object is assigned, which avoids setting DataContext to the
                // object it already holds.
                if (value != ViewModel) DataContext = value;
            }
        }

        public PivotView()
        {
            InitializeComponent();
        }

        public void SetReport(OlapReport report)
        {
            tvDimensions.Report = report;
        }

        /// <summary>
        /// Ensures the column width fits the content of the rows.
        /// </summary>
        private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Dictionary<string, ListView> lookupListViews = new Dictionary<string, ListView>
            {
                {nameof(PivotViewModel.AcrossDimensions), lvAcrossDimensions},
                {nameof(PivotViewModel.DownDimensions), lvDownDimensions}
            };
            // Only AcrossDimensions and DownDimensions trigger a resize; any other property name
            // misses the lookup and is ignored.
            if(lookupListViews.TryGetValue(e.PropertyName, out ListView listView))
            {
                ListViewColumnSizingHelper.AutoSizeColumns(listView);
            }
        }

        private void tvDimensions_DimensionDoubleClicked(object sender, DimensionSelectedEventArgs e)
        {
            // Every item in both lists must implement IHasDimension, or Cast throws while
            // enumerating.
            var down = lvDownDimensions.Items.Cast<IHasDimension>().FirstOrDefault(vm => vm.Dimension == e.Dimension);
            if (down != null)
            {
                lvDownDimensions.SelectedItem = down;
                lvDownDimensions.ScrollIntoView(down);
                return;
            }
            var across = lvAcrossDimensions.Items.Cast<IHasDimension>().FirstOrDefault(vm => vm.Dimension == e.Dimension);
            if (across != null)
            {
                lvAcrossDimensions.SelectedItem = across;
                lvAcrossDimensions.ScrollIntoView(across);
                return;
            }
            // Down is searched before across. For example, a dimension already across is only
            // selected there, and one in neither list is added down only if
            // CanAddDimensionIntoDownAxis allows it.
            if (ViewModel.CanAddDimensionIntoDownAxis(e.Dimension))
            {
                ViewModel.AddDimensionsIntoDownAxis(e.Dimension);
            }
        }
    }
}
