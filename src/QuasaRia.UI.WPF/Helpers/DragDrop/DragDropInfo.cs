using GongSolutions.Wpf.DragDrop;
using System.Collections.ObjectModel;

namespace QuasaRia.UI.WPF.Helpers.DragDrop
{
    public class DragDropInfo<T>
    {
        #region *** Properties  ***

        /// <summary>
        /// Gets or sets the item that was dropped.
        /// </summary>
        public T DroppedItem { get; set; }

        /// <summary>
        /// Gets the index where the <see cref="DroppedItem"/> was dropped.
        /// </summary>
        public int DropIndex { get; private set; }

        /// <summary>
        /// Gets the collection for the <see cref="DroppedItem"/>.
        /// </summary>
        public ObservableCollection<T> Collection { get; private set; }
        #endregion

        #region *** Constructor ***

        /// <summary>
        /// The drop index is stored as the position the item should take after it has been removed
        /// from the collection.
        /// </summary>
        public DragDropInfo(T droppedItem, ObservableCollection<T> collection, IDropInfo dropInfo)
        {
            this.DroppedItem = droppedItem;
            this.Collection = collection;

            int oldIndexIfAny = collection.IndexOf(droppedItem);
            this.DropIndex = dropInfo.InsertIndex;

            // Moving an item further down the same list shifts the target up by one once it has
            // been removed. For example, moving from index 1 with InsertIndex 4 gives 3.
            if (oldIndexIfAny != -1 && oldIndexIfAny < DropIndex)
                DropIndex -= 1;
        }
        #endregion
    }
}
