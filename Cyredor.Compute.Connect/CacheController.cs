/*
 * Memoizes async call results in one process-wide memory cache for an hour, keyed by method name,
 * argument values and the connection's two server addresses.
 */
using Microsoft.Extensions.Caching.Memory;

namespace Cyredor.Compute.Connect
{
    public class CacheController
    {
        static readonly IMemoryCache MemCache = new MemoryCache(new MemoryCacheOptions());

        public static async Task<TOut> CacheWrap<TOut>(Func<Task<TOut>> func, string methodName, Connection connection, params object[] keyFields)
        {
            // Null fields become empty strings: name "GetX" with fields (5, null) on servers "a"
            // and "b" gives the key "GetX-5--a-b".
            var keyFieldStr = string.Join("-", keyFields.Select(f => f != null ? f.ToString() : ""));
            string key = $"{methodName}-{keyFieldStr}-{connection.ServerAddress}-{connection.RemoteServerAddress}";

            if (MemCache.TryGetValue(key, out TOut? cached))
            {
                return cached!;
            }
            var val = await func.Invoke();
            MemCache.Set(key, val, TimeSpan.FromHours(1));
            return val;
        }
    }
}
