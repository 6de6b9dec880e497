/*
 * Stores Unity AudioClips as raw bytes and rebuilds them. The clip's float samples are copied byte
 * for byte, followed by three floats holding the sample count, channel count and frequency.
 * WriteAsync converts the clip on the calling thread and writes the bytes on a worker thread.
 * ReadAsync reads the stream on a worker thread, then parses the bytes back into a new clip in a
 * continuation. Both report conversion failures as failed operations, while invalid arguments
 * throw at once.
 */
using System;
using System.IO;
using Jalrarex.Unity.Caching;
using Jalrarex.Async;
using System.Threading;
using UnityEngine;
using AsyncOperation = Jalrarex.Async.AsyncOperation;

namespace MELLENIA.Cache
{
	public class RawAudioClipReader : IObjectReader, IObjectWriter
	{
                private static readonly Type SupportedType = typeof(AudioClip);

                public RawAudioClipReader()
                {
                }

                private static byte[] GetBytes(AudioClip audioClip)
                {
                        if (audioClip == null)
                        {
                                throw new ArgumentNullException("audioClip");
                        }

                        // Three extra floats trail the samples as a header. For example, 1000
                        // samples in 2 channels give 2003 floats, and 2003 * 4 = 8012 bytes.
                        var data = new float[audioClip.samples * audioClip.channels + 3];
                        if (!audioClip.GetData(data, 0))
                        {
                                throw new InvalidOperationException("AudioClip.GetData() failed");
                        }

                        data[data.Length - 3] = (float)audioClip.samples;
                        data[data.Length - 2] = (float)audioClip.channels;
                        data[data.Length - 1] = (float)audioClip.frequency;

                        byte[] output = new byte[data.Length * sizeof(float)];
                        // BlockCopy copies the floats' bytes in machine byte order, and FromBytes
                        // reads them back with the same layout.
                        Buffer.BlockCopy(data, 0, output, 0, output.Length);

                        return output;
                }

                private static AudioClip FromData(float[] data, int samples, int channels, int frequency)
                {
                        if (data == null)
                        {
                                throw new ArgumentNullException("data");
                        }

                        // Created as non-streamed so the whole sample buffer can be set at once.
                        // Only the samples are passed to SetData; the three header floats at
                        // the end of data are left out.
                        var sampleData = new float[samples * channels];
                        Array.Copy(data, sampleData, sampleData.Length);
                        var output = AudioClip.Create("AudioClip", samples, channels, frequency, false);
                        if (!output.SetData(sampleData, 0))
                        {
                                // The partly built clip is destroyed before throwing, so a failed
                                // rebuild leaves no clip behind.
                                UnityEngine.Object.Destroy(output);
                                throw new InvalidOperationException("AudioClip.SetData() failed");
                        }

                        if (!output.LoadAudioData())
                        {
                                UnityEngine.Object.Destroy(output);
                                throw new InvalidOperationException("AudioClip.LoadAudioData() failed");
                        }

                        return output;
                }

                private static AudioClip FromBytes(byte[] bytes)
                {
                        if (bytes == null)
                        {
                                throw new ArgumentNullException("bytes");
                        }

                        // The length must hold whole floats. For example, 8012 bytes give 2003
                        // floats, while 8013 bytes are rejected.
                        if (bytes.Length % sizeof(float) != 0)
                        {
                                throw new ArgumentException("bytes.Length must be a multiple of " + sizeof(float));
                        }

                        var data = new float[bytes.Length / sizeof(float)];
                        Buffer.BlockCopy(bytes, 0, data, 0, bytes.Length);

                        // The header is read from the last three floats. An array shorter than
                        // three floats fails at this index, and ReadAsync reports that as the
                        // operation's error.
                        int sampleCount = (int)data[data.Length - 3];
                        int channelCount = (int)data[data.Length - 2];
                        int frequency = (int)data[data.Length - 1];

                        return FromData(data, sampleCount, channelCount, frequency);
                }

                public bool CanRead(Type type)
                {
                        if (type == null)
                        {
                                throw new ArgumentNullException("type");
                        }

                        // Exact type check, so only AudioClip itself is accepted.
                        return (type == SupportedType);
                }

                public bool CanWrite(Type type)
                {
                        if (type == null)
                        {
                                throw new ArgumentNullException("type");
                        }

                        return CanRead(type);
                }

                public IResultAsyncOperation ReadAsync(Stream stream, Type type, object asyncState)
                {
                        if (stream == null)
                        {
                                throw new ArgumentNullException("stream");
                        }

                        if (type == null)
                        {
                                throw new ArgumentNullException("type");
                        }

                        if (!CanRead(type))
                        {
                                throw new ArgumentException("Unsupported type: " + type.FullName);
                        }

                        // Runs on a worker thread. Abort is checked only after the whole stream
                        // has been read, and it ends the work with AbortedException instead of a
                        // result.
                        var wait = new ResultAsyncOperationWork<byte[]>(handle =>
                        {
                                var result = stream.ReadToEnd();

                                if (handle.IsAbortRequired)
                                {
                                        throw new AbortedException();
                                }

                                handle.Complete(result);
                                        });

                        var read = AsyncOperation.ExecuteThreaded(wait, asyncState, SynchronizationContext.Current);
                        // The continuation turns a failed read into a failed AudioClip result and
                        // wraps any exception from FromBytes the same way, so bad data is never
                        // thrown to the caller.
                        return read.Then(asyncOperation =>
                                {
                                        var error = asyncOperation.ErrorException;
                        if (error != null)
                        {
                                return AsyncOperation.FromErrorResult<AudioClip>(error, asyncState);
                        }

                        AudioClip result = null;
                        try
                        {
                                        result = FromBytes(asyncOperation.Result);
                        }
                        catch (Exception ex)
                        {
                                        error = ex;
                        }

                        return error != null ? AsyncOperation.FromErrorResult<AudioClip>(error, asyncState) : AsyncOperation.FromResult(result, asyncState);
                },
                        asyncState);
                }

                public IAsyncOperation WriteAsync(Stream stream, object value, object asyncState)
                {
                        if (stream == null)
                        {
                                throw new ArgumentNullException("stream");
                        }

                        if (value == null)
                        {
                                throw new ArgumentNullException("value");
                        }

                        var type = value.GetType();
                        if (!CanWrite(type))
                        {
                                throw new ArgumentException("Unsupported type: " + type.FullName);
                        }

                        byte[] bytes = null;
                        Exception error = null;

                        // GetBytes runs here on the calling thread, before any threaded work, and
                        // any exception it raises becomes a failed operation.
                        try
                        {
                                bytes = GetBytes((AudioClip)value);
                        }
                        catch (Exception ex)
                        {
                                error = ex;
                        }

                        if (error != null)
                        {
                                return AsyncOperation.FromError(error, asyncState);
                        }                       

                        var write = new AsyncOperationWork(handle =>
                        {
                                stream.Write(bytes);

                                // Abort is checked only after the write returns, so the bytes may
                                // already be in the stream.
                                if (handle.IsAbortRequired)
                                {
                                        throw new AbortedException();
                                }

                                handle.Complete();
                                        });

                        return AsyncOperation.ExecuteThreaded(write, asyncState, SynchronizationContext.Current);
                }
        }
}
