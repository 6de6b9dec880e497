/*
 * Derives a cache key from the last segment of a path or URI, ignoring the requested type.
 */
using System;
using System.IO;

namespace Jalrarex.Unity.Content
{
    public class FileNameCacheKeyProvider : ICacheKeyProvider
    {
        public FileNameCacheKeyProvider() { }

        public string GetCacheKey(string path, Type type)
        {
            Uri fileUri;
            if (Uri.TryCreate(path, UriKind.Absolute, out fileUri))
            {
                path = fileUri.AbsolutePath;
            }

            var fileName = Path.GetFileName(path);
            return fileName;
        }
    }
}
