/*
 * Event data for a selection change. The affected dimensions must not be null and are copied into
 * a new list, so later changes to the caller's sequence don't appear here. The changed selection
 * and the previous selections are set after construction.
 */
using System.Collections.Generic;

using QuasaRia.Core.Contracts;
using QuasaRia.Core.Events;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Selections;

namespace QuasaRia.Core.Reports.Olap.EventArgs
{
    public class SelectionChangedEventArgs : PriorityEventHandlerEventArgs
    {
        public IEnumerable<Dimension> Dimensions { get; private set; }

        public ISelection ChangedSelection { get; set; }

        public IEnumerable<ISelection> PreviousSelections { get; set; }

        public SelectionChangedEventArgs(IEnumerable<Dimension> dimensions)
        {
            Contract.RequiresNotNull(dimensions, nameof(dimensions));

            Dimensions = new List<Dimension>(dimensions);
        }
    }
}
