// Stand-in for the COM clean-up extension methods of VSTOContrib.Core.Extensions (VSTOContrib.Core, not served here).
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace VSTOContrib.Core.Extensions
{
    /// <summary>
    /// Extension methods that release COM objects (runtime callable wrappers) once used; objects that
    /// are not COM objects are left alone.
    /// </summary>
    public static class ComObjectExtensions
    {
        /// <summary>
        /// Wraps the COM object so that a <c>using</c> block releases it.
        /// </summary>
        /// <typeparam name="T">The type of the COM object.</typeparam>
        /// <param name="resource">The COM object.</param>
        /// <returns>The wrapper.</returns>
        public static ComObjectWrapper<T> WithComCleanup<T>(this T resource)
        {
            return new ComObjectWrapper<T>(resource);
        }

        /// <summary>
        /// Releases the COM object now.
        /// </summary>
        /// <param name="resource">The COM object, or null.</param>
        public static void ReleaseComObject(this object resource)
        {
            if (resource != null && Marshal.IsComObject(resource))
            {
                Marshal.ReleaseComObject(resource);
            }
        }

        /// <summary>
        /// Enumerates a COM collection, releasing each item once the caller moves past it.
        /// </summary>
        /// <typeparam name="T">The item type.</typeparam>
        /// <param name="collection">The COM collection.</param>
        /// <returns>The items.</returns>
        public static IEnumerable<T> ComLinq<T>(this IEnumerable collection)
        {
            foreach (object item in collection)
            {
                try
                {
                    yield return (T)item;
                }
                finally
                {
                    item.ReleaseComObject();
                }
            }
        }
    }
}
