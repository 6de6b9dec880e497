/*
 * Keeps objects as one file per key under a configured directory. Registered writers turn objects
 * into bytes and registered readers turn them back, and the configured encrypter, if any, wraps
 * each file stream. AddAsync and GetAsync open the file and pass the stream to the first codec
 * that accepts the type. They then attach a completion handler that disposes the stream, and it
 * also deletes the file after a failed write. CleanupAsync runs on a worker thread and evicts the
 * oldest files by total size and by age. While one cleanup is pending, later calls return that
 * same operation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Jalrarex.Async;
using Jalrarex.Encrypting;

namespace Jalrarex.Unity.Caching
{
  public class FileStorageCache : ICache
  {
    // Private types

    private class AsyncOperationCompletedHandler
    {
      // Private data

      private readonly IAsyncOperation _asyncOperation;
      /// <summary>
      /// Holds the full file path, not a bare name; it is used only to delete the file after a
      /// failed write.
      /// </summary>
      private readonly string _fileName;
      /// <summary>
      /// The handler owns this stream and disposes it on completion; for writes this releases the
      /// exclusive FileShare.None lock on the file.
      /// </summary>
      private readonly Stream _stream;
      /// <summary>
      /// AddAsync passes true and GetAsync leaves it false, so a failed read never removes the
      /// cached file.
      /// </summary>
      private readonly bool _deleteFileOnError;

      // Initialization

      public AsyncOperationCompletedHandler(
        IAsyncOperation asyncOperation, string fileName, Stream stream, bool deleteFileOnError = false)
      {
        if (asyncOperation == null)
          throw new ArgumentNullException("asyncOperation");

        if (string.IsNullOrEmpty(fileName))
          throw new ArgumentException("fileName is null or empty");

        if (stream == null)
          throw new ArgumentNullException("stream");

        _asyncOperation = asyncOperation;
        _fileName = fileName;
        _stream = stream;
        _deleteFileOnError = deleteFileOnError;

        // The event subscription keeps this handler reachable, which is why callers can construct
        // it and drop the reference.
        _asyncOperation.Completed += AsyncOperation_Completed;
      }

      // Private operations

      private void AsyncOperation_Completed(object sender, EventArgs e)
      {
        var asyncOperation = (IAsyncOperation)sender;
        // Unsubscribing makes the handler run once and lets the operation release it.
        asyncOperation.Completed -= AsyncOperation_Completed;

        _stream.Dispose();

        // A successful write keeps its file; only an operation that reports an error, with the
        // flag set, deletes it.
        if (asyncOperation.ErrorException != null &&
            _deleteFileOnError && File.Exists(_fileName))
        {
          File.Delete(_fileName);
        }
      }
    }

    // Private data

    private readonly ICollection<IObjectWriter> _writers = new HashSet<IObjectWriter>();
    private readonly ICollection<IObjectReader> _readers = new HashSet<IObjectReader>();
    private readonly FileStorageCacheConfiguration _configuration;
    /// <summary>
    /// Non-null only while a cleanup is pending; CleanupAsyncOperation_Completed resets it.
    /// </summary>
    private IAsyncOperation _cleanupAsyncOperation;

    // Initialization

    public FileStorageCache(FileStorageCacheConfiguration configuration)
    {
      if (configuration == null)
        throw new ArgumentNullException("configuration");

      _configuration = configuration;
    }

    // Public operations

    public void RegisterWriter(IObjectWriter writer)
    {
      if (writer == null)
        throw new ArgumentNullException("writer");

      if (_writers.Contains(writer))
        throw new ArgumentException("The writer alread registered.");

      _writers.Add(writer);
    }

    public void RegisterReader(IObjectReader reader)
    {
      if (reader == null)
        throw new ArgumentNullException("reader");

      if (_readers.Contains(reader))
        throw new ArgumentException("The reader already registered.");

      _readers.Add(reader);
    }

    // Private operations

    private IObjectWriter FindWriter(Type objectType)
    {
      // Matches on the exact runtime type via CanWrite and returns null when none accepts it,
      // which AddAsync turns into an ArgumentException.
      foreach (var writer in _writers)
      {
        if (writer.CanWrite(objectType))
          return writer;
      }

      return null;
    }

    private IObjectReader FindReader(Type objectType)
    {
      foreach (var reader in _readers)
      {
        if (reader.CanRead(objectType))
          return reader;
      }

      return null;
    }

    /// <summary>
    /// The key becomes a file name inside DirPath, e.g. DirPath "cache" and key "a.png" give
    /// "cache/a.png" with the platform separator.
    /// </summary>
    private string GetFilePath(string key)
    {
      if (string.IsNullOrEmpty(key))
        throw new ArgumentException("key is null or empty");

      return Path.Combine(_configuration.DirPath, key);
    }

    // Public operations

    public bool Contains(string key)
    {
      var filePath = GetFilePath(key);
      return File.Exists(filePath);
    }

    public IAsyncOperation AddAsync(string key, object value, object asyncState)
    {
      if (string.IsNullOrEmpty(key))
        throw new ArgumentException("key is null or empty");

      if (value == null)
        throw new ArgumentNullException("value");

      var objectType = value.GetType();
      var writer = FindWriter(objectType);
      if (writer == null)
        throw new ArgumentException("Unsupported type: " + objectType.FullName);

      var dirPath = _configuration.DirPath;
      // File.Open does not create missing directories, so the directory is created on first add,
      // including after Clear.
      if (!Directory.Exists(dirPath))
        Directory.CreateDirectory(dirPath);

      // Prepare a stream.
      var filePath = GetFilePath(key);
      // FileMode.Create truncates an existing file, so adding an existing key overwrites it.
      Stream stream = File.Open(filePath, FileMode.Create, FileAccess.Write, FileShare.None);

      // Prepare an encrypter.
      var encrypter = _configuration.Encrypter;
      // The writer sees plain bytes and the file holds the encrypted form, so GetAsync must run
      // with the same encrypter.
      if (encrypter != null)
        stream = encrypter.GetOutputStream(stream);

      // Writes the value to the stream.
      var asyncOperation = writer.WriteAsync(stream, value, asyncState);

      // Release stream if write is completed or failed.
      new AsyncOperationCompletedHandler(asyncOperation, filePath, stream, true);

      return asyncOperation;
    }

    public IResultAsyncOperation GetAsync(string key, Type type, object asyncState)
    {
      if (string.IsNullOrEmpty(key))
        throw new ArgumentException("key is null or empty");

      if (type == null)
        throw new ArgumentNullException("type");

      var reader = FindReader(type);
      if (reader == null)
        throw new ArgumentException("Unsupported type: " + type.FullName);

      var filePath = GetFilePath(key);
      // A missing key makes File.Open throw here, synchronously, instead of returning a failed
      // operation; FileShare.Read allows parallel reads of one key.
      Stream stream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
      
      // Prepare a decrypter.
      var encrypter = _configuration.Encrypter;
      if (encrypter != null)
        stream = encrypter.GetInputStream(stream);

      var asyncOperation = reader.ReadAsync(stream, type, asyncState);

      // Release stream if read is completed or failed.
      new AsyncOperationCompletedHandler(asyncOperation, filePath, stream);

      return asyncOperation;
    }

    /// <summary>
    /// Returns true only when the file existed and was deleted.
    /// </summary>
    public bool Remove(string key)
    {
      var filePath = GetFilePath(key);

      if (File.Exists(filePath))
        File.Delete(filePath);
      else
        return false;

      return true;
    }

    private void CleanupAsyncOperation_Completed(object sender, EventArgs e)
    {
      var asyncOperation = (IAsyncOperation)sender;
      asyncOperation.Completed -= CleanupAsyncOperation_Completed;

      // The check keeps a finished older operation from clearing a newer one.
      if (asyncOperation == _cleanupAsyncOperation)
        _cleanupAsyncOperation = null;

      asyncOperation.Dispose();
    }

    public IAsyncOperation CleanupAsync(object asyncState)
    {
      // A pending cleanup is returned as is; this call's asyncState is then not used.
      if (_cleanupAsyncOperation != null)
        return _cleanupAsyncOperation;

      var cleanupWork = new AsyncOperationWork(
        handle =>
        {
          var dirPath = _configuration.DirPath;
          var lifetime = _configuration.Lifetime;
          var maxSize = _configuration.MaxSize;
          var now = DateTime.UtcNow;

          var fileNames = Directory.GetFiles(dirPath, "*", SearchOption.TopDirectoryOnly);

          // Get FileInfos sorted by LastModify.
          var fileInfos = fileNames
            .Select(fileName => new FileInfo(fileName))
            .OrderBy(fileInfo => now - fileInfo.LastWriteTimeUtc)
            .ToList();

          // Calculate total size in byte;
          var totalSize = fileInfos.Sum(fileInfo => fileInfo.Length);

          // The list runs newest to oldest, so the loop deletes from the oldest end. For example,
          // with MaxSize 100 and sizes 40, 50 and 30 (total 120), the oldest (30) is deleted,
          // leaving 90. The 50-byte file is then kept unless it is older than Lifetime.
          var stop = false;
          while (fileInfos.Count > 0 && !stop)
          {
            var index = fileInfos.Count - 1;
            var fileInfo = fileInfos[index];

            // A MaxSize of zero or below turns off the size limit, leaving only the age check.
            var delete = maxSize > 0 && totalSize > maxSize;

            if (!delete)
            {
              var span = now - fileInfo.LastWriteTimeUtc;
              delete = span > lifetime;
            }

            if (delete)
            {
              fileInfos.RemoveAt(index);

              totalSize -= fileInfo.Length;
              fileInfo.Delete();
            }

            // The loop stops at the first kept file, since every remaining file is newer.
            stop = !delete;
          }

          handle.Complete();
        });

      _cleanupAsyncOperation = AsyncOperation.ExecuteThreaded(
        cleanupWork, asyncState, SynchronizationContext.Current);

      _cleanupAsyncOperation.Completed +=
        CleanupAsyncOperation_Completed;

      return _cleanupAsyncOperation;
    }

    /// <summary>
    /// Removes the whole directory recursively; the next AddAsync recreates it.
    /// </summary>
    public void Clear()
    {
      var dirPath = _configuration.DirPath;
      if (Directory.Exists(dirPath))
        Directory.Delete(dirPath, true);
    }
  }
}
