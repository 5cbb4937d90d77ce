// Stand-in for the collection extension methods of ActiproSoftware.Windows.Extensions (ActiproSoftware WPF Shared, not served here).
using System.Collections.Generic;

namespace ActiproSoftware.Windows.Extensions
{
    /// <summary>
    /// Extension methods for collections.
    /// </summary>
    public static class CollectionExtensions
    {
        /// <summary>
        /// Adds each of the items to the collection, in order.
        /// </summary>
        /// <typeparam name="T">The item type.</typeparam>
        /// <param name="collection">The collection.</param>
        /// <param name="items">The items to add.</param>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                collection.Add(item);
            }
        }
    }
}
