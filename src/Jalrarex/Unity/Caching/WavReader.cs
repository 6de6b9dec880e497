#if !(NETFX_CORE || NETDASH || UNITY_IPHONE)
using System.IO;
using Jalrarex.Async;
using Jalrarex.Media.Audio.Wav;
using UnityEngine;

namespace Jalrarex.Unity.Caching
{
  public class WavReader : IObjectReader, IObjectWriter
  {
    // Private data

    private static readonly System.Type SupportedType = typeof(AudioClip);

    // Initialization

    public WavReader()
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

      return CanRead(type);
    }

    /// <summary>
    /// Reads the <see cref="AudioClip"/> asynchronously. See details <see cref="WavUtility.ReadWavAsync"/>.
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

      if (!CanRead(type))
        throw new System.ArgumentException("Unsupported type: " + type.FullName);

      // Reads the WAV data.
      return WavUtility.ReadWavAsync(stream, "wav", asyncState);
    }

    /// <summary>
    /// Asynchronously writes the <see cref="AudioClip"/> asynchronously. See details <see cref="IObjectWriter.WriteAsync"/>.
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

      var audioClip = (AudioClip)value;

      // Converts to 16bits.
      return WavUtility.WriteWavAsync(audioClip, stream, 16, asyncState);
    }
  }
}
#endif
