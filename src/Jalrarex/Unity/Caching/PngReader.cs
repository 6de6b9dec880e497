using System.IO;
using Jalrarex.Async;
using Jalrarex.Media.Images.Png;
using UnityEngine;

namespace Jalrarex.Unity.Caching
{
  /// <summary>
  /// Despite its name, also serves as the writer; it handles Texture2D only, and exact type
  /// equality means subclasses are rejected.
  /// </summary>
  public class PngReader : IObjectReader, IObjectWriter
  {
    // Private data

    private static readonly System.Type SupportedType = typeof(Texture2D);

    // Initialization

    public PngReader()
    {
    }

    // Public operations

    /// <summary>
    /// Gets value indicating whether supports reading the object of specified type.
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    public bool CanRead(System.Type type)
    {
      if (type == null)
        throw new System.ArgumentNullException("type");

      return type == SupportedType;
    }

    /// <summary>
    /// Gets value indicating whether the reader supports writing the object of specified type.
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    public bool CanWrite(System.Type type)
    {
      if (type == null)
        throw new System.ArgumentNullException("type");

      // Reading and writing support the same single type.
      return CanRead(type);
    }

    /// <summary>
    /// Reads the <see cref="Texture2D"/> asynchronously. See details <see cref="PngUtility.ReadASync"/>.
    /// </summary>
    /// <param name="stream"></param>
    /// <param name="type"></param>
    /// <param name="asyncState"></param>
    /// <returns></returns>
    /// <exception cref="System.ArgumentException">If <paramref name="type"/> is unsupported.</exception>
    public IResultAsyncOperation ReadAsync(Stream stream, System.Type type, object asyncState)
    {
      if (stream == null)
        throw new System.ArgumentNullException("stream");

      if (type == null)
        throw new System.ArgumentNullException("type");

      // FileStorageCache already checks this through FindReader, but direct callers get the same
      // guard.
      if (!CanRead(type))
        throw new System.ArgumentException("Unsupported type: " + type.FullName);

      // Reads the texture
      var texturePromise = PngUtility.ReadASync(stream, asyncState);
      return texturePromise;
    }

    /// <summary>
    /// Asynchronously writes the <see cref="Texture2D"/> asynchronously. See details <see cref="IObjectWriter.WriteAsync"/>.
    /// </summary>
    /// <param name="stream"></param>
    /// <param name="value"></param>
    /// <param name="asyncState"></param>
    /// <returns></returns>
    public IAsyncOperation WriteAsync(Stream stream, object value, object asyncState)
    {
      if (stream == null)
        throw new System.ArgumentNullException("stream");

      if (value == null)
        throw new System.ArgumentNullException("value");

      var type = value.GetType();
      if (!CanWrite(type))
        throw new System.ArgumentException("Unsupported type: " + type.FullName);

      // The cast is safe after CanWrite, which admits only exact Texture2D.
      var texture = (Texture2D)value;

      return PngUtility.WriteASync(stream, texture, asyncState);
    }
  }
}
