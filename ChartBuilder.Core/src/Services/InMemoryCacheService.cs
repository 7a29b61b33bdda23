/*
 * Keeps values in a process-local memory cache keyed by string, each stored with an absolute
 * expiry. Get returns default(T) when the key is missing, has expired or holds a value that is not
 * a T.
 */
using Microsoft.Extensions.Caching.Memory;
using System;

namespace ChartBuilder.Core.Services
{
    public class InMemoryCacheService : ICacheService
    {
        readonly IMemoryCache _cache;

        public InMemoryCacheService()
        {
            _cache = new MemoryCache(new MemoryCacheOptions());
        }

        public T Get<T>(string key)
        {
            if (!_cache.TryGetValue(key, out T value))
            {
                value = default(T);
            }
            return value;
        }

        public void Set<T>(string key, T value, DateTimeOffset absoluteExpiry)
        {
            _cache.Set(key, value, absoluteExpiry);
        }

        public void Remove(string key)
        {
            _cache.Remove(key);
        }
    }
}
