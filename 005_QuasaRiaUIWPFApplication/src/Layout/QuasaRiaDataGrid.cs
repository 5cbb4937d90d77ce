using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QuasaRia.Core.IoC;
using QuasaRia.UI.WPF.Helpers.Clipboard;
using Microsoft.Extensions.Logging;

namespace QuasaRia.UI.WPF.Application.Layout
{
    /// <summary>
    /// A WPF Datagrid that has our callback procedures attached
    /// </summary>
    class QuasaRiaDataGrid : DataGrid
    {
        public static readonly DependencyProperty ColumnsSourceProperty = DependencyProperty.Register(
            nameof(ColumnsSource), typeof(ObservableCollection<DataGridColumn>), typeof(QuasaRiaDataGrid), new PropertyMetadata(null, OnColumnsSourceChanged));

        /// <summary>
        /// The columns the grid shows (a report's ColumnCollection); the grid's Columns follow the collection as it
        /// changes.
        /// </summary>
        public ObservableCollection<DataGridColumn> ColumnsSource
        {
            get => (ObservableCollection<DataGridColumn>)GetValue(ColumnsSourceProperty);
            set => SetValue(ColumnsSourceProperty, value);
        }

        private static void OnColumnsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (QuasaRiaDataGrid)d;
            if (e.OldValue is ObservableCollection<DataGridColumn> oldColumns)
            {
                oldColumns.CollectionChanged -= grid.OnColumnsChanged;
            }
            if (e.NewValue is ObservableCollection<DataGridColumn> newColumns)
            {
                newColumns.CollectionChanged += grid.OnColumnsChanged;
            }
            grid.OnColumnsChanged(e.NewValue, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Added columns are inserted where the collection has them; any other change takes the whole collection anew.
        /// </summary>
        private void OnColumnsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                for (int i = 0; i < e.NewItems.Count; i++)
                {
                    Columns.Insert(e.NewStartingIndex + i, (DataGridColumn)e.NewItems[i]);
                }
            }
            else
            {
                Columns.Clear();
                foreach (DataGridColumn column in ColumnsSource ?? Enumerable.Empty<DataGridColumn>())
                {
                    Columns.Add(column);
                }
            }
        }

        /// <summary>
        /// The grid puts its data on the clipboard first, and the HTML form is removed from it
        /// afterwards.
        /// </summary>
        protected override void OnExecutedCopy(ExecutedRoutedEventArgs args)
        {
            base.OnExecutedCopy(args);

            try
            {
                // A clipboard failure is logged as a warning instead of being thrown, so the data
                // already copied is kept.
                ClipboardHelper.FilterOutHtmlFromClipboard();
            }
            catch (Exception ex)
            {
                var logger = IocContainer.Instance.Get<ILogger<QuasaRiaDataGrid>>();
                logger.LogWarning(ex, "An exception occurred while trying to copy results grid data to the clipboard");
            }
        }
    }

}
