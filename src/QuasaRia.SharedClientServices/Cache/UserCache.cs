using System;
using QuasaRia.Core.Security.SecurityInfo;
using Microsoft.Extensions.Caching.Memory;

namespace QuasaRia.SharedClientServices.Cache
{
    /// <summary>
    /// Caches values per signed-in user in the shared memory cache: the same key never returns
    /// another user's value.
    /// </summary>
    public class UserCache
    {
        private readonly IMemoryCache memoryCache;
        private readonly ISecurityInfo securityInfo;

        public UserCache(IMemoryCache memoryCache, ISecurityInfo securityInfo)
        {
            this.memoryCache = memoryCache;
            this.securityInfo = securityInfo;
        }

        /// <summary>
        /// Returns the user's cached value for the key, or gets it and keeps it for the given time.
        /// </summary>
        public T GetOrCreate<T>(string key, Func<T> getData, TimeSpan absoluteExpirationRelativeToNow)
        {
            return memoryCache.GetOrCreate($"{nameof(UserCache)}:{securityInfo.UserId}:{key}", entry =>
            {
                entry.AbsoluteExpirationRelativeToNow = absoluteExpirationRelativeToNow;
                return getData();
            });
        }
    }
}
