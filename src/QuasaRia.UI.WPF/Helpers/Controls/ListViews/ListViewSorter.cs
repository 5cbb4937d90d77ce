/*
 * Sorts a ListView's default collection view when a GridView column header is clicked.
 * ColumnHeaderClickedHandler picks the direction from the previous click and the sort property
 * from the column's binding path or header text. It then calls Sort, which replaces the view's
 * sort descriptions. The two fields carry the previous click between calls, so one sorter instance
 * should serve one list.
 */
using QuasaRia.Core.Contracts;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ActiproSoftware.Windows.Extensions;

namespace QuasaRia.UI.WPF.Helpers.Controls.ListViews
{
    public class ListViewSorter
    {
        #region Private Members
        private GridViewColumnHeader lastHeaderClicked;
        /// <summary>
        /// Starts as Ascending, the enum's default value.
        /// </summary>
        private ListSortDirection lastDirection;
        #endregion

        #region Constructors
        public ListViewSorter(){}
        #endregion

        #region Public Methods
        public void ColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            var headerClicked = e.OriginalSource as GridViewColumnHeader;
            if (headerClicked == null || headerClicked.Role == GridViewColumnHeaderRole.Padding) return;

            ListSortDirection direction;

            // A different header restarts at Ascending, and the same header flips direction. On
            // the very first click lastHeaderClicked is null, so the flip branch runs against the
            // default Ascending and the list sorts Descending.
            if ((headerClicked != lastHeaderClicked) && (lastHeaderClicked != null))
            {
                direction = ListSortDirection.Ascending;
            }
            else
            {
                if (lastDirection == ListSortDirection.Ascending)
                {
                    direction = ListSortDirection.Descending;
                }
                else
                {
                    direction = ListSortDirection.Ascending;
                }
            }

            // The binding path is preferred because it names a property the collection view can
            // sort on; a string header is the fallback.
            string header = (headerClicked.Column.DisplayMemberBinding as Binding)?.Path.Path ?? headerClicked.Column.Header as string;
            Sort(sender, direction, header);

            lastHeaderClicked = headerClicked;
        }

        /// <summary>
        /// sender must be a ListView. All listed columns are sorted in one direction, in the order
        /// given.
        /// </summary>
        public void Sort(object sender, ListSortDirection direction, params string[] sortColumns)
        {
            Contract.Requires(sortColumns.Length > 0, "There should be at least 1 sortColumn.");
            try
            {
                ICollectionView dataView = CollectionViewSource.GetDefaultView(((ListView)sender).ItemsSource);

                // Existing sort descriptions are cleared, so each sort replaces the previous one
                // instead of adding to it.
                dataView.SortDescriptions.Clear();
                IEnumerable<SortDescription> sorts = sortColumns.Select(x => new SortDescription(x, direction));

#pragma warning disable
                dataView.SortDescriptions.AddRange(sorts);
#pragma warning restore
                dataView.Refresh();
            }
            catch (InvalidOperationException) { }
            // Recorded even when the view rejected the sort with InvalidOperationException, which
            // the catch ignores.
            lastDirection = direction;
        }
        #endregion
    }
}
