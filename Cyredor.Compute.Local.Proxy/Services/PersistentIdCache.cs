/*
 * Puts an in-memory cache in front of the remote lookup of calcs by persistent calc id, using a
 * call object taken once from the factory at construction. Every query argument is part of the
 * cache key, so requests that differ in version, latest flag, fields or limit are fetched and
 * cached separately.
 */
using Cyredor.Compute.Models;
using Cyredor.Compute.Local.Proxy.Services.Wrappers;
using Microsoft.Extensions.Caching.Memory;
using Cyredor.Compute.Connect;
using Cyredor.Compute.Local.Proxy.Services.Factories;

namespace Cyredor.Compute.Local.Proxy.Services
{
    public class PersistentIdCache:IPersistentIdCache
    {
        private readonly IMemoryCache _memoryCache;
        private readonly IDrameZoCall _call;

        public PersistentIdCache(IMemoryCache memoryCache, IDrameZoServiceFactory drameZoServiceFactory)
        {
            _memoryCache = memoryCache;
            // Fetched once here and reused by every lookup this instance makes.
            _call = drameZoServiceFactory.GetCallObject();
        }

        private string GenerateCacheKey(string persistentCalcId, bool latest, string fields, int major, int minor, int patch, int limit)
        {
            // Null arguments become empty text. For example, id p1, latest true, null fields,
            // version 1.2.0 and limit 5 give the key p1-1-2-0-True--5.
            return $"{persistentCalcId}-{major}-{minor}-{patch}-{latest}-{fields}-{limit}";
        }

        public async Task<List<Calc>?> GetCalcsByPersistentCalcIdAsync(Connection connection, string? persistentCalcId, bool latest, string? fields,
                                                                 int major, int minor, int patch, int limit){            
            string cacheKey = GenerateCacheKey(persistentCalcId, latest, fields, major, minor, patch, limit);

            // Check if the result is already cached
            if (_memoryCache.TryGetValue<List<Calc>>(cacheKey, out List<Calc>? results))
            {
                return results;
            }
            else
            {
                // Fetch data from API if not cached
                results = await _call.GetCalcsByPersistentCalcIdAsync(connection, persistentCalcId, latest, fields,
                major, minor, patch, limit);

                // Cache the result
                var cacheEntryOptions = new MemoryCacheEntryOptions()
                       .SetSlidingExpiration(TimeSpan.FromHours(3)) // Cache expires if not accessed for 3 hours
                       .SetAbsoluteExpiration(TimeSpan.FromHours(6)); // Cache always expires after 6 hours

                // On a miss the fetched result is stored under the key, so the next identical
                // request is served from memory until the entry expires.
                _memoryCache.Set<List<Calc>>(cacheKey, results, cacheEntryOptions);
            }

            return results;
        }

    }
}
