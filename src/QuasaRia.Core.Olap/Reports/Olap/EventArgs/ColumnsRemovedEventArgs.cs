/*
 * Event data listing the column definitions removed from a report; the sequence is stored as
 * passed, without a copy, and can't be replaced after construction.
 */
using System.Collections.Generic;

using QuasaRia.Core.Events;
using QuasaRia.Core.Reports.Olap.Columns;

namespace QuasaRia.Core.Reports.Olap.EventArgs
{
    public class ColumnsRemovedEventArgs : PriorityEventHandlerEventArgs
    {
        public IEnumerable<ColumnDefinition> RemovedColumns { get; private set; }

        public ColumnsRemovedEventArgs(IEnumerable<ColumnDefinition> removedColumns)
        {
            RemovedColumns = removedColumns;
        }
    }
}
