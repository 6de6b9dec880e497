/*
 * Reads and writes whole strings on a stream with a fixed encoding, UTF-8 unless another is given.
 * Each call validates its arguments at once, then does the stream work on a worker thread through
 * AsyncOperation.ExecuteThreaded. Abort is checked only after the full read or write.
 */
using System;
using System.IO;
using System.Text;
using Jalrarex.Async;
using Jalrarex.Unity.Caching;
using System.Threading;

namespace MELLENIA.Cache
{
        public class TextReader : IObjectReader, IObjectWriter
        {
                private readonly Encoding _encoding;

                public TextReader(Encoding encoding)
                {
                        if (encoding == null)
                        {
                                throw new ArgumentNullException("encoding");
                        }

                        _encoding = encoding;
                }

                public TextReader() : this(Encoding.UTF8)
                {
                }

                public bool CanWrite(Type type)
                {
                        // Only string itself is supported, for reading and writing alike.
                        return (type == typeof(string));
                }

                public bool CanRead(Type type)
                {
                        return CanWrite(type);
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

                        var wait = new ResultAsyncOperationWork(handle =>
                        {
                                string result;
                                // Disposing the StreamReader also closes the stream, so the stream
                                // cannot be used after the read.
                                using (var reader = new StreamReader(stream, _encoding))
                                {
                                        result = reader.ReadToEnd();
                                }

                                if (handle.IsAbortRequired)
                                {
                                        throw new AbortedException();
                                }

                                handle.Complete(result);
                        });

                        return AsyncOperation.ExecuteThreaded(wait, asyncState, SynchronizationContext.Current);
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

                        var wait = new AsyncOperationWork(handle =>
                        {
                                // Disposing the writer flushes the text and closes the stream.
                                // With the default UTF-8 encoding, a byte-order mark is written at
                                // the start of an empty stream, and the StreamReader in ReadAsync
                                // detects and skips it.
                                using (var writer = new StreamWriter(stream, _encoding))
                                {
                                        writer.Write((string)value);
                                }

                                // An abort here only turns the finished write into an
                                // AbortedException; the text is already in the stream.
                                if (handle.IsAbortRequired)
                                {
                                        throw new AbortedException();
                                }

                                handle.Complete();
                        });

                        return AsyncOperation.ExecuteThreaded(wait, asyncState, SynchronizationContext.Current);
                }
     }
}
