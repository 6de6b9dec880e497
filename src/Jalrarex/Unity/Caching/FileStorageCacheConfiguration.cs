/*
 * Holds the settings FileStorageCache reads on each call. The directory and encrypter are fixed at
 * construction, while the lifetime and size limit stay settable.
 */
using System;
using Jalrarex.Encrypting;

namespace Jalrarex.Unity.Caching
{
  public class FileStorageCacheConfiguration
  {
    private readonly string _dirPath;
    private readonly IEncrypter _encrypter;
    /// <summary>
    /// Cleanup deletes files whose last write is older than this; the default is seven days.
    /// </summary>
    private TimeSpan _lifetime = TimeSpan.FromDays(7);
    /// <summary>
    /// A limit in bytes on the directory's top-level files; zero or below turns off size eviction.
    /// </summary>
    private long _maxSize = 268435456; // 1024 * 1024 * 256 = 256MB.

    public FileStorageCacheConfiguration(string dirPath, IEncrypter encrypter = null)
    {
      if (string.IsNullOrEmpty(dirPath))
        throw new ArgumentException("dirPath is null or empty");

      _dirPath = dirPath;
      _encrypter = encrypter;
    }

    public string DirPath
    {
      get { return _dirPath; }
    }

    public IEncrypter Encrypter
    {
      get { return _encrypter; }
    }

    public TimeSpan Lifetime
    {
      get { return _lifetime; }
      set { _lifetime = value; }
    }

    public long MaxSize
    {
      get { return _maxSize; }
      set { _maxSize = value; }
    }
  }
}
