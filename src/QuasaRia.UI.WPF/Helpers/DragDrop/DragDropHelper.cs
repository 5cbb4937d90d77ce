using GongSolutions.Wpf.DragDrop;
using Microsoft.Extensions.Logging;
using QuasaRia.Core.IoC;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;

namespace QuasaRia.UI.WPF.Helpers.DragDrop
{
    public class DragDropHelper
    {
        public static bool DropItem<T>(DragDropInfo<T> dragDropInfo)
        {
            // Appends the item when the index lies past the end or when the collection is empty,
            // and inserts it otherwise.
            if (dragDropInfo.DropIndex > dragDropInfo.Collection.Count || !dragDropInfo.Collection.Any())
                dragDropInfo.Collection.Add(dragDropInfo.DroppedItem);
            else
                dragDropInfo.Collection.Insert(dragDropInfo.DropIndex, dragDropInfo.DroppedItem);

            return true;
        }

        public static bool DropItem<T>(ObservableCollection<T> collection, IDropInfo dropInfo)
        {
            // The drop info must be built before the Remove call, because it reads the item's old
            // index.
            var dragDropInfo = new DragDropInfo<T>((T)dropInfo.Data, collection, dropInfo);

            //Remove from original location if move initiated here
            collection.Remove(dragDropInfo.DroppedItem);

            // Then call other DropItem
            return DropItem(dragDropInfo);
        }

        public static void DragOver<T>(Action dragOverHandler)
        {
            try
            {
                dragOverHandler();
            }
            catch  (COMException) { /* This exception is raised whenever a user tries to drag an item to an Excel sheet. No fix is available. */
            }
            catch (Exception ex)
            {
                IocContainer.Instance.Get<ILogger<DragDropHelper>>()
                            .LogError(ex, "An unexpected error occurred while dragging.");
            }
        }

    }
}
