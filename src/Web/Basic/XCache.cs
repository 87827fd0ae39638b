/*
 * Thin wrapper over the process-wide ASP.NET HttpRuntime.Cache. Names are upper-cased before use,
 * so "adv" and "ADV" address the same entry. Save and SaveObject store a string or any object,
 * either with no expiry or with an absolute expiry a given number of minutes ahead. Load,
 * LoadObject and Clear read or drop entries by the same naming rule. Cached objects are held by
 * reference, so mutating an object returned by LoadObject changes what every later reader sees.
 */
using System;
using System.Web;
using System.Web.Caching;

namespace DocSharer.Web.Basic
{
    /// <summary>
    /// 缓存管理
    /// </summary>
    public static class XCache
    {
        /// <summary>
        /// 保存缓存
        /// </summary>
        /// <param name="cacheName">名称</param>
        /// <param name="cacheValue">值</param>
        public static void Save(string cacheName, string cacheValue)
        {
            // cacheName must not be null in any method here, since ToUpper is called on it first.
            Cache cache = HttpRuntime.Cache;
            // Indexer assignment inserts or replaces the entry with no expiration. It stays until
            // it is removed or the cache evicts it under memory pressure.
            cache[cacheName.ToUpper()] = cacheValue;
        }


        /// <summary>
        /// 保存对象缓存
        /// </summary>
        /// <param name="cacheName">名称</param>
        /// <param name="cacheValue">值</param>
        public static void SaveObject(string cacheName, object cacheValue)
        {
            Cache cache = HttpRuntime.Cache;
            cache[cacheName.ToUpper()] = cacheValue;
        }

        /// <summary>
        /// 保存短期缓存
        /// </summary>
        /// <param name="cacheName">名称</param>
        /// <param name="cacheValue">值</param>
        /// <param name="iMinuteSpan">缓存分钟数</param>
        public static void Save(string cacheName, string cacheValue, int iMinuteSpan)
        {
            // The expiry is absolute: with iMinuteSpan = 10 at 12:00, the entry lapses at 12:10
            // whether or not it is read. TimeSpan.Zero turns sliding expiry off, and a zero or
            // negative span sets an expiry that is not later than now.
            DateTime dt = DateTime.Now.AddMinutes(iMinuteSpan);

            HttpRuntime.Cache.Insert(cacheName.ToUpper(), cacheValue, null, dt, TimeSpan.Zero);
        }


        /// <summary>
        /// 保存短期缓存
        /// </summary>
        /// <param name="cacheName">名称</param>
        /// <param name="cacheValue">值</param>
        /// <param name="iMinuteSpan">缓存分钟数</param>
        public static void SaveObject(string cacheName, object cacheValue, int iMinuteSpan)
        {
            DateTime dt = DateTime.Now.AddMinutes(iMinuteSpan);

            HttpRuntime.Cache.Insert(cacheName.ToUpper(), cacheValue, null, dt, TimeSpan.Zero);
        }

        /// <summary>
        /// 加载
        /// </summary>
        /// <param name="cacheName"></param>
        /// <returns></returns>
        public static string Load(string cacheName)
        {
            Cache cache = HttpRuntime.Cache;
            // A missing or expired entry yields an empty string. Anything else is returned through
            // ToString, so objects saved with SaveObject also load here as text.
            object value = cache.Get(cacheName.ToUpper());
            if (value != null)
            {
                return value.ToString();
            }

            return "";
        }

        /// <summary>
        /// 加载对象
        /// </summary>
        /// <param name="cacheName"></param>
        /// <returns></returns>
        public static object LoadObject(string cacheName)
        {
            Cache cache = HttpRuntime.Cache;
            // This takes two lookups. If the item expires between them, the indexer returns null,
            // which is the same result as a miss.
            if (cache.Get(cacheName.ToUpper()) != null)
            {
                return cache[cacheName.ToUpper()];
            }

            return null;
        }

        /// <summary>
        /// 清空缓存
        /// </summary>
        /// <param name="cacheName"></param>
        public static void Clear(string cacheName)
        {
            Cache cache = HttpRuntime.Cache;

            // The entry is removed only when it is present. Clearing an absent name does nothing.
            if (cache.Get(cacheName.ToUpper()) != null)
                cache.Remove(cacheName.ToUpper());
        }
    }//end class
}
