using System;
using Jalrarex.Async;

namespace Jalrarex.Unity.Caching
{
  /// <summary>
  /// A store of values by key.
  /// </summary>
  public interface ICache
  {
    bool Contains(string key);

    IAsyncOperation AddAsync(string key, object value, object asyncState);

    IResultAsyncOperation GetAsync(string key, Type type, object asyncState);

    bool Remove(string key);

    IAsyncOperation CleanupAsync(object asyncState);

    void Clear();
  }
}
