using System;

namespace Jalrarex.Unity.Content
{
    /// <summary>
    /// Maps a content path (and type, which may be null) to the key it is cached under.
    /// </summary>
    public interface ICacheKeyProvider
    {
        string GetCacheKey(string path, Type type);
    }
}
