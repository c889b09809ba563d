using System;

namespace Dart.Linq
{
    /// <summary>
    /// Cacheable query produces an object that can produce a cache key to identify
    /// itself quickly and as detailed as possible.
    /// </summary>
    public interface ICacheable
    {
        bool IsCacheable { get; }
        String CacheKey { get; }
    }
}
