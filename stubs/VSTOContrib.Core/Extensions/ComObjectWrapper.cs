// Stand-in for VSTOContrib.Core.Extensions.ComObjectWrapper<T> (VSTOContrib.Core, not served here).
using System;

namespace VSTOContrib.Core.Extensions
{
    /// <summary>
    /// Holds a COM object for a <c>using</c> block and releases it when disposed.
    /// </summary>
    /// <typeparam name="T">The type of the COM object.</typeparam>
    public class ComObjectWrapper<T> : IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ComObjectWrapper{T}"/> class.
        /// </summary>
        /// <param name="resource">The COM object.</param>
        public ComObjectWrapper(T resource)
        {
            this.Resource = resource;
        }

        /// <summary>
        /// Gets the COM object; default once disposed.
        /// </summary>
        public T Resource { get; private set; }

        /// <summary>
        /// Releases the COM object.
        /// </summary>
        public void Dispose()
        {
            object resource = this.Resource;
            this.Resource = default(T);
            resource.ReleaseComObject();
        }
    }
}
