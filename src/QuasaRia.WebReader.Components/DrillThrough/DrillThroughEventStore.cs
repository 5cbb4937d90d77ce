/*
 * Holds drill-through event arguments in memory, each tagged with the circuit id that saved it, so
 * a later request can claim them by event id. Save appends an entry. RetrieveAndDelete hands an
 * entry back once and removes it. ClearDrillThroughEventsByCircuitId drops every entry for one
 * circuit. All three lock the same object around the shared list.
 */
using QuasaRia.Core.Olap.Reports.EventArgs;

namespace QuasaRia.WebReader.Components.DrillThrough;

public class DrillThroughEventStore
{
    private readonly object locker = new();
    private List<DrillThroughStoreItem> store = [];

    public void Save(string circuitId, DrillThroughEventArgs drillThroughEvent)
    {
        var item = new DrillThroughStoreItem { CircuitId = circuitId, DrillThroughEventArgs = drillThroughEvent };
        lock (locker)
        {
            store.Add(item);
        }
    }

    /// <summary>
    /// Returns null when no stored entry has the given event Id, for example when that entry was
    /// already retrieved or its circuit was cleared.
    /// </summary>
    public DrillThroughEventArgs? RetrieveAndDelete(Guid drillThroughEventId)
    {
        lock (locker)
        {
            // SingleOrDefault throws if two stored entries carry the same event Id.
            var item = store.SingleOrDefault(x => x.DrillThroughEventArgs.Id == drillThroughEventId);
            DrillThroughEventArgs? returnValue = null;
            if (item is not null)
            {
                returnValue = item.DrillThroughEventArgs;
                store.Remove(item);
            }
            return returnValue;
        }
    }

    public void ClearDrillThroughEventsByCircuitId(string circuitId)
    {
        lock (locker)
        {
            // ToList takes a snapshot so that removing entries does not modify the list while the
            // Where query is still enumerating it.
            var itemsToRemove = store.Where(x => x.CircuitId == circuitId).ToList();
            foreach (var item in itemsToRemove)
            {
                store.Remove(item);
            }
        }
    }

    private class DrillThroughStoreItem
    {
        public string CircuitId
        {
            get; set;
        }

        public DrillThroughEventArgs DrillThroughEventArgs
        {
            get; set;
        }
    }
}
