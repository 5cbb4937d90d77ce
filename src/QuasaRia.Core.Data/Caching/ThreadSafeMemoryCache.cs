using System;
using System.Runtime.Caching;

namespace QuasaRia.Core.Caching
{
    /// <summary>
    /// An in-memory cache keyed by string whose entries expire a given number of seconds after
    /// they are added. Null values are not stored.
    /// </summary>
    public class ThreadSafeMemoryCache : IDisposable
    {
        private readonly object sync = new object();

        private MemoryCache cache = new MemoryCache(Guid.NewGuid().ToString());

        public void Add(string key, object value, int expirationSeconds)
        {
            if (value == null)
            {
                Remove(key);
                return;
            }

            lock (sync)
            {
                cache.Set(key, value, DateTimeOffset.UtcNow.AddSeconds(expirationSeconds));
            }
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            object item;
            lock (sync)
            {
                item = cache.Get(key);
            }

            if (item is T typedItem)
            {
                value = typedItem;
                return true;
            }

            value = default(T);
            return false;
        }

        /// <summary>
        /// Returns the cached value, or makes it with valueFunc and caches it.
        /// </summary>
        public T AddOrGetItem<T>(string key, Func<T> valueFunc, int expirationSeconds)
        {
            if (TryGetValue(key, out T value))
            {
                return value;
            }

            value = valueFunc();
            Add(key, value, expirationSeconds);
            return value;
        }

        public void Remove(string key)
        {
            lock (sync)
            {
                cache.Remove(key);
            }
        }

        public void Clear()
        {
            lock (sync)
            {
                var old = cache;
                cache = new MemoryCache(Guid.NewGuid().ToString());
                old.Dispose();
            }
        }

        public void Dispose()
        {
            lock (sync)
            {
                cache.Dispose();
            }
        }
    }
}
