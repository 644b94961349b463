using System.Collections.Generic;
using System.Data;
using System.Runtime.Caching;

namespace Welbeza.DataAccessLayer
{
    /// <summary>
    /// The tables cached for the tenants, in MemoryCache.Default under TENANT_TABLE. Each item
    /// depends on a marker file: when the file changes, the item is dropped.
    /// </summary>
    public static class CacheManager
    {
        public static void AddCacheItem(string Key, DataTable Data, string FileDependencyPath)
        {
            CacheItemPolicy policy = new CacheItemPolicy();
            policy.ChangeMonitors.Add(new HostFileChangeMonitor(new List<string> { FileDependencyPath }));
            MemoryCache.Default.Set(Key, Data, policy);
        }

        public static void RemoveCacheItem(string Key)
        {
            MemoryCache.Default.Remove(Key);
        }
    }
}
