/*
 * Narrow cache contract: a typed lookup by string key, a store with entry options, and removal of
 * one key.
 */
using Microsoft.Extensions.Caching.Memory;

namespace Dashboard.Backend.BLL.Caching.Interface
{
    public interface IMyMemoryCache
    {
        bool TryGet<T>(string key, out T value);
        void Set<T>(string key, T value, MemoryCacheEntryOptions options);
        void Remove(string key);
    }
}
