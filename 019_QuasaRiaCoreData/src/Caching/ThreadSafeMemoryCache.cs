using System;
using System.Collections.Concurrent;

namespace QuasaRia.Core.Caching
{
    /// <summary>
    /// A keyed in-memory cache that many threads may use at once. Entries added with Add expire a
    /// fixed number of seconds after they were added; entries made by AddOrGetItem expire after
    /// the given number of minutes without access.
    /// </summary>
    public class ThreadSafeMemoryCache : IDisposable
    {
        private class Entry
        {
            public object Value;
            public DateTime Expires;
            public TimeSpan Sliding;
        }

        private readonly ConcurrentDictionary<string, Entry> entries = new ConcurrentDictionary<string, Entry>();

        /// <summary>
        /// Adds or replaces the entry for the key; it expires expirySeconds from now.
        /// </summary>
        public void Add(string key, object value, int expirySeconds)
        {
            this.entries[key] = new Entry { Value = value, Expires = DateTime.UtcNow.AddSeconds(expirySeconds) };
        }

        /// <summary>
        /// True with the value when an unexpired entry of type T is held for the key.
        /// </summary>
        public bool TryGetValue<T>(string key, out T value)
        {
            value = default(T);
            if (!this.entries.TryGetValue(key, out Entry entry))
            {
                return false;
            }
            if (entry.Expires <= DateTime.UtcNow)
            {
                this.entries.TryRemove(key, out _);
                return false;
            }
            if (entry.Sliding > TimeSpan.Zero)
            {
                entry.Expires = DateTime.UtcNow.Add(entry.Sliding);
            }
            if (!(entry.Value is T typed))
            {
                return false;
            }
            value = typed;
            return true;
        }

        /// <summary>
        /// Returns the held value for the key, or calls getItem and holds its result with a
        /// sliding expiry of slidingExpirationMinutes.
        /// </summary>
        public T AddOrGetItem<T>(string key, Func<T> getItem, int slidingExpirationMinutes)
        {
            if (this.TryGetValue(key, out T value))
            {
                return value;
            }
            value = getItem();
            var sliding = TimeSpan.FromMinutes(slidingExpirationMinutes);
            this.entries[key] = new Entry { Value = value, Expires = DateTime.UtcNow.Add(sliding), Sliding = sliding };
            return value;
        }

        public void Remove(string key)
        {
            this.entries.TryRemove(key, out _);
        }

        public void Clear()
        {
            this.entries.Clear();
        }

        public void Dispose()
        {
            this.entries.Clear();
        }
    }
}
