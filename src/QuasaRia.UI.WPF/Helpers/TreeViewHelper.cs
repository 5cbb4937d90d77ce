/*
 * Static helpers that move a set of selected items one position up or down in an
 * ObservableCollection. CanMoveUp and CanMoveDown refuse when the collection is null or empty, or
 * when the first or last element is itself selected, so no selected item is pushed past an edge.
 * MoveUp and MoveDown run that check, then Move shifts every selected item by one step in an order
 * that keeps adjacent selected items in their relative order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace QuasaRia.UI.WPF.Helpers
{
    public class TreeViewHelper
    {
        public static bool CanMoveUp<T>(IEnumerable<T> collection, IEnumerable<T> objectsToMove)
        {
            var canMove = false;
            if(collection != null)
            {
                canMove = collection.Count() > 0 && !HasExpectedIndex(0, collection, objectsToMove);
            }
            return canMove;
        }

        public static bool CanMoveDown<T>(IEnumerable<T> collection, IEnumerable<T> objectsToMove)
        {
            var canMove = false;
            if (collection != null)
            {
                // lastIndex holds the count, so the last element checked is at lastIndex - 1; with
                // five items that is index 4.
                var lastIndex = collection.Count();
                canMove = lastIndex > 0 && !HasExpectedIndex(lastIndex - 1, collection, objectsToMove);
            }
            return canMove;
        }


        public static void MoveUp<T>(ObservableCollection<T> collection, IEnumerable<T> objectsToMove)
        {
            if (CanMoveUp(collection, objectsToMove))
            {
                Move(-1, collection, objectsToMove);
            }
        }

        public static void MoveDown<T>(ObservableCollection<T> collection, IEnumerable<T> objectsToMove)
        {
            if (CanMoveDown(collection, objectsToMove))
            {
                Move(1, collection, objectsToMove);
            }
        }

        private static void Move<T>(int numSpaces, ObservableCollection<T> collection, IEnumerable<T> objectsToMove)
        {
            // Items are paired with their positions, and this deferred sequence is enumerated once
            // below, before any Move call changes the collection.
            var collectionWithOrdinals = collection.Select((item, i) => new { Item = item, Ordinal = i });

            var toBeMovedList = new List<ToBeMoved<T>>();

            foreach (var index in collectionWithOrdinals)
            {
                // Each collection item that equals one of the objects to move is recorded with its
                // position before moving.
                var match = objectsToMove.FirstOrDefault(o => index.Item.Equals(o));
                if (match != null)
                {
                    toBeMovedList.Add(new ToBeMoved<T>() { OriginalItem = index.Item, NewItem = match, Ordinal = index.Ordinal});
                }
            }

            if(numSpaces > 0)
            {
                // Moving down processes the recorded items from last to first. With [A,B,C,D] and
                // B and C selected, C goes from 2 to 3 and B from 1 to 2, giving [A,D,B,C]; in
                // forward order B would land on index 2 first, the recorded ordinal 2 would then
                // point at B, giving [A,C,D,B].
                toBeMovedList.Reverse();
            }

            foreach (var item in toBeMovedList)
            {
                collection.Move(item.Ordinal, item.Ordinal + numSpaces);
            }
        }

        /// <summary>
        /// Returns true when the element at index is one of the objects to move, using default
        /// equality through Intersect.
        /// </summary>
        private static bool HasExpectedIndex<T>(int index, IEnumerable<T> collection, IEnumerable<T> objectsToMove)
        {
            var edge = false;
            if (collection.Count() >= index)
            {
                var edgeItem = collection.ElementAt(index);
                edge = objectsToMove.Intersect(new[] { edgeItem }).Any();
            }
            return edge;
        }

        /// <summary>
        /// Records a matched item with its position before any move; Move uses Ordinal as the
        /// source index.
        /// </summary>
        private class ToBeMoved<T>
        {
            public T OriginalItem { get; set; }
            public T NewItem { get; set; }
            public int Ordinal { get; set; }

            public override int GetHashCode()
            {
                if(OriginalItem != null) 
                {
                    return OriginalItem.GetHashCode();
                }

                return 0;
            }
        }
    }
}
