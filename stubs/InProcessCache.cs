// 替身：代替厂商的 TortaVia.Cache 缓存库，只含本模块调用的成员，交给 Microsoft.Extensions.Caching.Memory 完成缓存。
using System;
using Microsoft.Extensions.Caching.Memory;

namespace TortaVia.Cache
{
    /// <summary>
    /// 进程内缓存（Remove(string) 由 MemoryCache 提供）
    /// </summary>
    public class InProcessCache : MemoryCache
    {
        public InProcessCache()
            : base(new MemoryCacheOptions())
        {
        }
    }

    /// <summary>
    /// 缓存扩展方法
    /// </summary>
    public static class InProcessCacheExtensions
    {
        /// <summary>
        /// 取缓存值；没有时取 factory 的值，非 null 时存入缓存（给出 expire 时按该时长过期）
        /// </summary>
        public static T GetOrAddCache<T>(this InProcessCache cache, string key, Func<string, T> factory, TimeSpan? expire = null)
        {
            if (cache.TryGetValue(key, out T value))
            {
                return value;
            }
            value = factory(key);
            if (value != null)
            {
                if (expire.HasValue)
                {
                    cache.Set(key, value, expire.Value);
                }
                else
                {
                    cache.Set(key, value);
                }
            }
            return value;
        }
    }
}
