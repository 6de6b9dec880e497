/*
 * Chaining helpers that register codecs and return the same cache. Beyond null checks they defer
 * to RegisterWriter and RegisterReader, so duplicate registration still throws.
 */
using System;

namespace Jalrarex.Unity.Caching
{
  public static class FileStorageCacheExtensions
  {
    public static FileStorageCache WithWriter(this FileStorageCache cache, IObjectWriter writer)
    {
      if (cache == null)
        throw new ArgumentNullException("cache");

      if (writer == null)
        throw new ArgumentNullException("writer");

      cache.RegisterWriter(writer);

      return cache;
    }

    public static FileStorageCache WithReader(this FileStorageCache cache, IObjectReader reader)
    {
      if (cache == null)
        throw new ArgumentNullException("cache");

      if (reader == null)
        throw new ArgumentNullException("reader");

      cache.RegisterReader(reader);

      return cache;
    }

    public static FileStorageCache WithWriterAndReader<T>(
      this FileStorageCache cache, T writerAndReader)
        where T : class, IObjectWriter, IObjectReader
    {
      if (cache == null)
        throw new ArgumentNullException("cache");

      if (writerAndReader == null)
        throw new ArgumentNullException("writerAndReader");

      // One object implementing both interfaces is registered as a writer, then as a reader. If it
      // is already a writer, the call throws before the reader step.
      return cache.WithWriter(writerAndReader).WithReader(writerAndReader);
    }
  }
}
