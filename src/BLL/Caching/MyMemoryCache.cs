/*
 * Passes each cache call straight to the injected IMemoryCache, so entries live in this process's
 * memory and expire according to the options given to Set.
 */
using Dashboard.Backend.BLL.Caching.Interface;
using Microsoft.Extensions.Caching.Memory;

namespace Dashboard.Backend.BLL.Caching
{
    public class MyMemoryCache : IMyMemoryCache
    {
        private readonly IMemoryCache _memoryCache;

        public MyMemoryCache(IMemoryCache memoryCache)
        {
            _memoryCache = memoryCache;
        }

        public bool TryGet<T>(string key, out T value) => _memoryCache.TryGetValue(key, out value);

        /// <summary>
        /// Set replaces any entry already stored under the same key.
        /// </summary>
        public void Set<T>(string key, T value, MemoryCacheEntryOptions options) => _memoryCache.Set(key, value, options);

        public void Remove(string key) => _memoryCache.Remove(key);
    }
}
