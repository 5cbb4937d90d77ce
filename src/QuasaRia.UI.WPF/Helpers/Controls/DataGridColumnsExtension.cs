using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace QuasaRia.UI.WPF.Helpers.Controls
{
    /// <summary>
    /// Attached property that gives a DataGrid the columns a view model builds; the grid's Columns follow the
    /// collection as it changes.
    /// </summary>
    public static class DataGridColumnsExtension
    {
        /// <summary>
        /// Identifies the ColumnsSource dependency property.
        /// </summary>
        public static readonly DependencyProperty ColumnsSourceProperty = DependencyProperty.RegisterAttached("ColumnsSource", typeof(ObservableCollection<DataGridColumn>), typeof(DataGridColumnsExtension), new PropertyMetadata(null, OnColumnsSourceChanged));

        /// <summary>
        /// The handler each grid keeps on its current collection, so that it can be taken off again.
        /// </summary>
        private static readonly DependencyProperty ColumnsChangedHandlerProperty = DependencyProperty.RegisterAttached("ColumnsChangedHandler", typeof(NotifyCollectionChangedEventHandler), typeof(DataGridColumnsExtension), new PropertyMetadata(null));

        /// <summary>
        /// Gets the columns the grid shows.
        /// </summary>
        public static ObservableCollection<DataGridColumn> GetColumnsSource(DependencyObject obj)
        {
            return (ObservableCollection<DataGridColumn>)obj.GetValue(ColumnsSourceProperty);
        }

        /// <summary>
        /// Sets the columns the grid shows.
        /// </summary>
        public static void SetColumnsSource(DependencyObject obj, ObservableCollection<DataGridColumn> value)
        {
            obj.SetValue(ColumnsSourceProperty, value);
        }

        /// <summary>
        /// A new collection replaces all of the grid's columns, so the columns of the old one are free for another
        /// grid. The target must be a DataGrid.
        /// </summary>
        private static void OnColumnsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (DataGrid)d;
            var handler = (NotifyCollectionChangedEventHandler)grid.GetValue(ColumnsChangedHandlerProperty);
            if (handler == null)
            {
                handler = (sender, args) => OnColumnsChanged(grid, args);
                grid.SetValue(ColumnsChangedHandlerProperty, handler);
            }

            if (e.OldValue is ObservableCollection<DataGridColumn> oldColumns)
            {
                oldColumns.CollectionChanged -= handler;
            }
            if (e.NewValue is ObservableCollection<DataGridColumn> newColumns)
            {
                newColumns.CollectionChanged += handler;
            }
            OnColumnsChanged(grid, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Added columns are inserted where the collection has them; any other change takes the whole collection anew.
        /// </summary>
        private static void OnColumnsChanged(DataGrid grid, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                for (int i = 0; i < e.NewItems.Count; i++)
                {
                    grid.Columns.Insert(e.NewStartingIndex + i, (DataGridColumn)e.NewItems[i]);
                }
            }
            else
            {
                grid.Columns.Clear();
                foreach (DataGridColumn column in GetColumnsSource(grid) ?? Enumerable.Empty<DataGridColumn>())
                {
                    grid.Columns.Add(column);
                }
            }
        }
    }
}
