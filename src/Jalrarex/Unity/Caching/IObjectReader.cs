using System;
using System.IO;
using Jalrarex.Async;

namespace Jalrarex.Unity.Caching
{
  /// <summary>
  /// Reads a value of a supported type from a stream.
  /// </summary>
  public interface IObjectReader
  {
    bool CanRead(Type type);

    IResultAsyncOperation ReadAsync(Stream stream, Type type, object asyncState);
  }
}
