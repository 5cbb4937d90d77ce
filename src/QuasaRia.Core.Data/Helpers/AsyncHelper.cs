using System;
using System.Threading;
using System.Threading.Tasks;

namespace QuasaRia.Core.Helpers
{
    /// <summary>
    /// Runs async work from synchronous code.
    /// </summary>
    public static class AsyncHelper
    {
        /// <summary>
        /// Runs the async function on the thread pool and blocks until it ends, so a caller's
        /// synchronization context cannot deadlock it. A fault comes out as an <see cref="AggregateException"/>.
        /// </summary>
        public static T RunSync<T>(Func<Task<T>> func, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.Run(func, cancellationToken).Result;
        }

        /// <summary>
        /// Starts the async function on the thread pool without waiting for it; a fault is observed and dropped.
        /// </summary>
        public static void FireAndForget(Func<Task> func)
        {
            Task.Run(func).ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
