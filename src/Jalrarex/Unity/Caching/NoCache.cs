/*
 * A cache that stores nothing. Lookups and removals report false, add and get return operations
 * already failed with NotSupportedException, and cleanup completes at once.
 */
using System;
using Jalrarex.Async;

namespace Jalrarex.Unity.Caching
{
  public class NoCache : ICache
  {
    public bool Contains(string key)
    {
      return false;
    }

    public IAsyncOperation AddAsync(string key, object value, object asyncState)
    {
      return AsyncOperation.FromError(new NotSupportedException(), null);
    }

    public IResultAsyncOperation GetAsync(string key, Type type, object asyncState)
    {
      return AsyncOperation.FromErrorResult(new NotSupportedException(), null);
    }

    public bool Remove(string key)
    {
      return false;
    }

    public IAsyncOperation CleanupAsync(object asyncState)
    {
      return AsyncOperation.FromResult(asyncState);
    }

    public void Clear()
    {
    }
  }
}
