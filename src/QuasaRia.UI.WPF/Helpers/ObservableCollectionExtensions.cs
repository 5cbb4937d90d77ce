/*
 * Extension methods that move selected items one step up or down inside an ObservableCollection.
 * Each first asks CanMoveUp or CanMoveDown and does nothing when that returns false. Otherwise it
 * hands the collection's own Move method to a MoveUp or MoveDown overload as the callback, so the
 * reordering goes through the observable collection.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using QuasaRia.Core.Extensions;

namespace QuasaRia.UI.WPF.Helpers
{
    public static class ObservableCollectionExtensions
    {
        public static void MoveUp<T>(this ObservableCollection<T> collection, IEnumerable<T> objectsToMove)
        {
            if (collection.CanMoveUp(objectsToMove))
            {
                collection.MoveUp(objectsToMove, collection.Move);
            }
        }

        public static void MoveDown<T>(this ObservableCollection<T> collection, IEnumerable<T> objectsToMove)
        {
            if (collection.CanMoveDown(objectsToMove))
            {
                collection.MoveDown(objectsToMove, collection.Move);
            }
        }
    }
}
