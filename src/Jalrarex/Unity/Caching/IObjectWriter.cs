using System;
using System.IO;
using Jalrarex.Async;

namespace Jalrarex.Unity.Caching
{
  /// <summary>
  /// Writes a value of a supported type to a stream.
  /// </summary>
  public interface IObjectWriter
  {
    bool CanWrite(Type type);

    IAsyncOperation WriteAsync(Stream stream, object value, object asyncState);
  }
}
