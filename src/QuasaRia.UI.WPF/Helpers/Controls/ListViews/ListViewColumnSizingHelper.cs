using System.Collections.Generic;
using System.Windows.Controls;


namespace QuasaRia.UI.WPF.Helpers.Controls.ListViews
{
    public static class ListViewColumnSizingHelper
    {
        /// <summary>
        /// Turn on auto sizing for columns of a lsit view and returns a list with the new
        /// column widths.
        /// </summary>
        public static IEnumerable<int> AutoSizeColumns(ListView lv)
        {
            var widths = new List<int>();

            // If the view is not a GridView, the result is an empty list.
            GridView gridView = lv.View as GridView;
            if (gridView != null)
            {
                foreach (GridViewColumn gvc in gridView.Columns)
                {
                    //Turn on sizing if never been turned on.
                    if (double.IsNaN(gvc.Width))
                        gvc.Width = gvc.ActualWidth;
                    // NaN makes the column auto-size to its content. A fixed width is set first so
                    // that the NaN is a real change and triggers a fresh measure.
                    gvc.Width = double.NaN;
                }

                // One layout pass measures every column afresh.
                lv.UpdateLayout();

                foreach (GridViewColumn gvc in gridView.Columns)
                {
                    // Widths are cut to whole units, so 120.7 gives 120.
                    widths.Add((int)gvc.ActualWidth);
                }
            }

            return widths;
        }
    }
}
