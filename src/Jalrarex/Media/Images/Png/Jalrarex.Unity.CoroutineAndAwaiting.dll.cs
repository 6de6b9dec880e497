/*
 * Decodes PNG streams into Unity textures and encodes textures into PNG streams as
 * coroutine-driven async operations, and also declares two inspector property attributes and three
 * finders that search a Transform hierarchy. ReadASync and WriteASync start a coroutine on
 * CoroutineHost.Current. Each coroutine hands one band of rows at a time to ReadPixels or
 * WritePixels through AsyncOperation.ExecuteThreaded, yields every frame until that band finishes,
 * and only then touches the Texture2D, so texture calls stay on the coroutine. Abort requests on
 * the outer handle are forwarded to the running band, which checks them between 4096-byte chunks.
 * The finders keep their traversal state in queues, so each Next call resumes where the previous
 * one stopped.
 */
using System.Threading;
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Jalrarex.Async;
using Jalrarex.Unity;

namespace Jalrarex.Media.Images.Png {
    public static class PngUtility {
        /// <summary>
        /// Progress is reported only when it has moved by more than this fraction of the total,
        /// which caps the notifications for one image at roughly ten thousand.
        /// </summary>
        private const float ProgressNotifyThreshold = 0.0001f;

        /// <summary>
        /// Converts count pixels, which must be whole rows, from the reader into pixels starting at
        /// offset, and flips row order inside the band so the first row read lands in the band's
        /// last row. It reads in chunks of at most 4096 bytes, stops early when the reader returns
        /// no bytes, and completes the handle with the number of pixels actually converted. It runs
        /// on a worker thread and touches only the reader and the array.
        /// </summary>
        private static void ReadPixels(PngReader reader, Color[] pixels, int offset, int count, IResultAsyncOperationHandle<int> handle) {
            IImageInfo imageInfo = reader.ImageInfo;
            byte channels = imageInfo.Channels();
            // Partial rows are rejected because the row flip below needs a whole number of lines.
            if (count % imageInfo.Width != 0) { throw new ArgumentException(string.Format("count ({0}) must be multiples of image width ({1})", count, imageInfo.Width)); }
            int linesCount = (count / imageInfo.Width);
            byte[] readBuffer = new byte[4096];
            // This is the number of whole pixels per buffer fill: with 4 channels it is 1024, and
            // with 3 channels it is 1365, using 4095 bytes.
            int pixelsPerStep = (readBuffer.Length / channels);
            int readedPixels = 0;
            while (readedPixels < count) {
                int pixelsToRead = Math.Min(count - readedPixels, pixelsPerStep);
                int readed = reader.Read(readBuffer, 0, (pixelsToRead * channels));
                // End of data ends the band, and the caller sees the shortened count through the
                // handle's result.
                if (readed <= 0) { break; }
                // A chunk that ends mid-pixel would shift every later channel, so it is treated as
                // an error.
                if ((readed % channels) != 0) { throw new InvalidOperationException(string.Format("Readed bytes ({0}) are not multiples of {1}", readed, channels)); }
                int readedPixelsNow = (readed / channels);
                for (int i = 0; (i < readedPixelsNow); i++) {
                    int line = ((readedPixels + i) / imageInfo.Width);
                    int column = ((readedPixels + i) % imageInfo.Width);
                    int pixelIndex = (offset + ((linesCount - 1 - line) * imageInfo.Width) + column);
                    Color pixel = pixels[pixelIndex];
                    // Only the first channels components are written; alpha starts opaque, and other
                    // missing ones keep the values left in the reused array from the last band.
                    pixel.a = 1.0f;
                    // Unity's Color indexer maps 0..3 to r, g, b and a, and dividing by 255 turns
                    // a byte into 0..1; for example, 128 gives about 0.502.
                    for (int k = 0; (k < channels); k++) { pixel[k] = (readBuffer[(i * channels) + k] / 255.0f); }
                    pixels[pixelIndex] = pixel;
                }
                readedPixels += readedPixelsNow;
                // Abort is only noticed between chunks, and the exception leaves the worker before
                // Complete is called.
                if (handle.IsAbortRequired) { throw new AbortedException(); }
                // Sleep(0) gives up the rest of the time slice so other ready threads can run
                // between chunks.
                Thread.Sleep(0);
            }
            handle.Complete(readedPixels);
        }

        /// <summary>
        /// Coroutine body behind ReadASync. It reads the header, then repeatedly decodes up to
        /// linesPerStep rows on a worker thread into one reused array and copies each band into the
        /// texture. An error at any step stops the loop, destroys a partly filled texture and goes
        /// to handle.Error. Otherwise Apply uploads the texture once after all bands and the
        /// texture goes to Complete. A height of zero reads nothing and completes with a null
        /// texture.
        /// </summary>
        private static IEnumerator ReadTexture(Stream stream, IResultAsyncOperationHandle<Texture2D> handle) {
            // StartCoroutine runs a routine up to its first yield at once, so yielding first moves
            // all work to a later frame and no handle callback can fire before ReadASync has
            // returned.
            yield return null;
            float progress = 0.0f;
            Exception errorException = null;
            Texture2D texture = null;
            IImageInfo imageInfo = null;
            PngReader reader = new PngReader(stream);
            // Header errors are captured rather than thrown so they reach the handle as an error.
            try { imageInfo = reader.ImageInfo; } catch (Exception ex) { errorException = ex; }
            if (errorException == null) {
                // Each band holds about 32768 pixels: width 100 gives 327 lines, and width 40000
                // gives 0, which is raised to 1 line.
                int linesPerStep = (Mathf.Max((32768 / imageInfo.Width), 1));
                // One full-band array is reused for every band, including a shorter last band.
                Color[] pixels = new Color[(imageInfo.Width * linesPerStep)];
                int totalPixelsToRead = (imageInfo.Width * imageInfo.Height);
                int totalReadedPixels = 0;
                while ((totalReadedPixels < totalPixelsToRead) && (errorException == null)) {
                    // For width 100 and height 500, the first band is 327 lines and the second is
                    // min(173, 327) = 173.
                    int linesToRead = Math.Min(((totalPixelsToRead - totalReadedPixels) / imageInfo.Width), linesPerStep);
                    // The lambda captures linesToRead, declared inside the loop, so each band's
                    // worker sees its own value. The reader and array are shared, but only one
                    // band runs at a time because the coroutine waits for completion before
                    // starting the next.
                    IResultAsyncOperation<int> readAsyncOperation = Jalrarex.Async.AsyncOperation.ExecuteThreaded<int>((IResultAsyncOperationHandle<int> __handle) => { ReadPixels(reader, pixels, 0, (linesToRead * imageInfo.Width), __handle); }, (object)null, (SynchronizationContext)null);
                    // The flag is reset per band, so an abort still in effect also aborts each
                    // later band, while each band's Abort is called only once.
                    bool pendingAbort = false;
                    while (!readAsyncOperation.IsCompleted) {
                        if (handle.IsAbortRequired && !(pendingAbort)) {
                            pendingAbort = true;
                            readAsyncOperation.Abort();
                        }

                        // Polls once per frame while the worker thread does the decoding.
                        yield return null;
                    }

                    errorException = readAsyncOperation.ErrorException;
                    if (errorException != null) { continue; }
                    int readedPixels = readAsyncOperation.Result;
                    // Zero pixels means the data ended before the image was full, and a count that
                    // is not whole rows cannot be placed by SetPixels.
                    if ((readedPixels <= 0) || ((readedPixels % imageInfo.Width) != 0)) { errorException = new InvalidOperationException(); continue; }
                    // The texture is created lazily on the first good band, as RGBA32 with no
                    // mipmaps, so a failure in the header or first band allocates no texture.
                    if (texture == null) { texture = new Texture2D(imageInfo.Width, imageInfo.Height, TextureFormat.RGBA32, false, false); }
                    // Unity's pixel y runs upward from the bottom, so bands are placed from the
                    // top of the texture downward. With width 100 and height 500, the first 327
                    // rows go at y = 500 - 327 = 173 and the next 173 rows go at y = 0.
                    try { texture.SetPixels(0, (imageInfo.Height - (((totalReadedPixels + readedPixels) / imageInfo.Width))), imageInfo.Width, (readedPixels / imageInfo.Width), pixels); } catch (Exception ex) { errorException = ex; }
                    if (errorException != null) { continue; }
                    totalReadedPixels += readedPixels;
                    // After the first band in the example, progress is 32700 / 50000 = 0.654.
                    float actualProgress = ((float) (totalReadedPixels) / (float) (totalPixelsToRead));
                    if (Mathf.Abs(actualProgress - progress) > ProgressNotifyThreshold) {
                        progress = actualProgress;
                        handle.Progress(progress);
                    }
                }
            }

            if (errorException != null) {
                // A partly written texture is destroyed, so callers receive either a complete
                // texture or none.
                if (texture != null) { Texture2D.Destroy(texture); texture = null; }
                handle.Error(errorException);
                yield break;
            }

            { if (texture != null) { texture.Apply(); } }
            handle.Complete(texture);
        }

        /// <summary>
        /// Starts ReadTexture on the current coroutine host and returns its operation, whose result
        /// is the decoded texture. It throws synchronously if the stream is null or
        /// CoroutineHost.Current is null.
        /// </summary>
        public static IResultAsyncOperation<Texture2D> ReadASync(Stream stream, object asyncState) {
            if (stream == null) { throw new ArgumentNullException(nameof(stream)); }
            ICoroutineHost coroutineHost = CoroutineHost.Current;
            if (coroutineHost == null) { throw new InvalidOperationException($"{nameof(CoroutineHost)}.{nameof(CoroutineHost.Current)} is null"); }
            return coroutineHost.ExecuteAsync<Texture2D>(((IResultAsyncOperationHandle<Texture2D> handle) => {
                return ReadTexture(stream, handle);
            }), asyncState);
        }

        /// <summary>
        /// Mirror of ReadPixels: converts count pixels from the array into bytes and writes them,
        /// taking the band's last row first, so rows reach the writer from the top of the band
        /// downward. Only the first channels components of each Color are used.
        /// </summary>
        private static void WritePixels(PngWriter writer, Color[] pixels, int offset, int count, IAsyncOperationHandle handle) {
            IImageInfo imageInfo = writer.ImageInfo;
            byte channels = imageInfo.Channels();
            if (count % imageInfo.Width != 0) { throw new ArgumentException(string.Format("count ({0}) must be multiples of image width ({1})", count, imageInfo.Width)); }
            int linesCount = (count / imageInfo.Width);
            byte[] readBuffer = new byte[4096];
            int pixelsPerStep = (readBuffer.Length / channels);
            int writtenPixels = 0;
            while (writtenPixels < count) {
                // Uses the same chunking as ReadPixels: with 4 channels, each Write gets up to
                // 4096 bytes for 1024 pixels.
                int pixelsToWrite = Mathf.Min(count - writtenPixels, pixelsPerStep);
                for (int i = 0; (i < pixelsToWrite); i++) {
                    int line = ((writtenPixels + i) / imageInfo.Width);
                    int column = ((writtenPixels + i) % imageInfo.Width);
                    int pixelIndex = (offset + ((linesCount - 1 - line) * imageInfo.Width) + column);
                    Color pixel = pixels[pixelIndex];
                    // Math.Round rounds halves to even. For example, 0.5 * 255 = 127.5 becomes
                    // 128, and 0.502 * 255 ≈ 128.01 becomes 128.
                    for (int k = 0; (k < channels); k++) { readBuffer[(i * channels) + k] = (byte) Math.Round((double) (pixel[k] * 255.0f)); }
                }

                writer.Write(readBuffer, 0, (pixelsToWrite * channels));
                writtenPixels += pixelsToWrite;
                // As in ReadPixels, abort is checked only after a chunk has been written, so the
                // stream may already hold part of the band.
                if (handle.IsAbortRequired) { throw new AbortedException(); }
                Thread.Sleep(0);
            }

            handle.Complete();
        }

        /// <summary>
        /// Coroutine body behind WriteASync. It describes the texture as 8-bit colour with alpha,
        /// then walks bands of about 32768 pixels from the top of the texture down, reading each
        /// band with GetPixels on the coroutine and encoding it on a worker thread. Errors stop the
        /// loop and go to handle.Error; otherwise Complete is called after the last band.
        /// </summary>
        private static IEnumerator WriteTexture(Texture2D texture, Stream stream, IAsyncOperationHandle handle) {
            yield return null;
            float progress = 0.0f;
            Exception errorException = null;
            IImageInfo imageInfo = new ImageInfo { Width = texture.width, Height = texture.height, BitDepth = 8, ColorType = (ImageColorType.Color | ImageColorType.Alpha), CompressionMethod = 0, FilterMethod = 0, InterlaceMethod = 0 };
            PngWriter writer = new PngWriter(stream, imageInfo);
            int linesPerStep = (Mathf.Max((32768 / imageInfo.Width), 1));
            int totalPixelsToWrite = (imageInfo.Width * imageInfo.Height);
            int totalWritenPixels = 0;
            while ((totalWritenPixels < totalPixelsToWrite) && (errorException == null)) {
                int linesToWrite = Math.Min(((totalPixelsToWrite - totalWritenPixels) / imageInfo.Width), linesPerStep);
                Color[] pixels = null;
                // Example with width 100 and height 500: the first band is read at y = 500 - 0 -
                // 327 = 173 (rows 173..499), and the second at y = 500 - 327 - 173 = 0. GetPixels
                // stays on the coroutine because Unity texture access belongs to the main thread.
                try { pixels = texture.GetPixels(0, ((imageInfo.Height - (totalWritenPixels / imageInfo.Width)) - linesToWrite), imageInfo.Width, linesToWrite); } catch (Exception ex) { errorException = ex; }
                if (errorException != null) { continue; }
                // Each band gets a fresh array captured by the lambda, so the worker owns it until
                // the band completes.
                IAsyncOperation writeAsyncOperation = Jalrarex.Async.AsyncOperation.ExecuteThreaded((IAsyncOperationHandle __handle) => { WritePixels(writer, pixels, 0, pixels.Length, __handle); }, (object)null, (SynchronizationContext)null);
                bool pendingAbort = false;
                while (!writeAsyncOperation.IsCompleted) {
                    if (handle.IsAbortRequired && !(pendingAbort)) {
                        pendingAbort = true;
                        writeAsyncOperation.Abort();
                    }

                    yield return null;
                }

                errorException = writeAsyncOperation.ErrorException;
                if (errorException != null) { continue; }
                // pixels.Length equals linesToWrite times width, so the count advances by whole
                // rows.
                totalWritenPixels += pixels.Length;
                float actualProgress = ((float) (totalWritenPixels) / (float) (totalPixelsToWrite));
                if (Mathf.Abs(actualProgress - progress) > ProgressNotifyThreshold) {
                    progress = actualProgress;
                    handle.Progress(progress);
                }
            }

            if (errorException != null) { handle.Error(errorException); yield break; }
            handle.Complete();
        }

        /// <summary>
        /// Starts WriteTexture on the current coroutine host. It throws before any work is
        /// scheduled if the stream or texture is null or no host exists.
        /// </summary>
        public static IAsyncOperation WriteASync(Stream stream, Texture2D value, object asyncState) {
            if (stream == null) { throw new ArgumentNullException(nameof(stream)); }
            if (value == null) { throw new ArgumentNullException(nameof(value)); }
            ICoroutineHost coroutineHost = CoroutineHost.Current;
            if (coroutineHost == null) { throw new InvalidOperationException($"{nameof(CoroutineHost)}.{nameof(CoroutineHost.Current)} is null"); }
            var texture = value;
            return coroutineHost.ExecuteAsync(((IAsyncOperationHandle handle) => {
                return WriteTexture(texture, stream, handle);
            }), asyncState);
        }
    }
}
namespace Jalrarex.Unity {
    /// <summary>
    /// Inspector marker carrying a display range, 0 to 1 by default; CoroutineWorker puts it on its
    /// progress field.
    /// </summary>
    public class ProgressPropertyAttribute : PropertyAttribute {
        private readonly float _minValue;
        private readonly float _maxValue = 1.0f;
        public ProgressPropertyAttribute(float minValue, float maxValue) {
            _minValue = minValue;
            _maxValue = maxValue;
        }

        public ProgressPropertyAttribute() : this(0, 1.0f) { }
        public float MinValue { get { return _minValue; } }
        public float MaxValue { get { return _maxValue; } }
    }

    /// <summary>
    /// Inspector marker carrying an optional format string, which is null when built without
    /// arguments.
    /// </summary>
    public class ReadOnlyPropertyAttribute : PropertyAttribute {
        private readonly string _format;
        public ReadOnlyPropertyAttribute(string format) {
            _format = format;
        }

        public ReadOnlyPropertyAttribute() : this(null) { }
        public string Format { get { return _format; } }
    }
}
namespace Jalrarex.Unity.Searching {
    /// <summary>
    /// Lazily enumerates components of type T on root and all its descendants, breadth-first: root,
    /// then its children by index, then grandchildren. Each Next call returns one component the
    /// predicate accepts.
    /// </summary>
    public sealed class ComponentFinder<T> : IComponentFinder<T>, IFinder {
        private readonly Transform _root;
        private readonly Predicate<T> _predicate;
        private readonly Queue<Transform> _searchQueue = new Queue<Transform>();
        private readonly Queue<T> _componentQueue = new Queue<T>();
        private T _current = default(T);
        public ComponentFinder(Transform root, Predicate<T> predicate) {
            if (root == null) { throw new ArgumentNullException(nameof(root)); }
            if (predicate == null) { throw new ArgumentNullException(nameof(predicate)); }
            _root = root;
            _predicate = predicate;
            _searchQueue.Enqueue(_root);
        }

        object IFinder.Current { get { return _current; } }
        public T Current { get { return _current; } }
        /// <summary>
        /// Returns true and sets Current for the next match, or returns false and resets Current to
        /// default once the hierarchy is exhausted. Components left over from the last visited node
        /// are checked first, so matches on one node come out in GetComponents order before the
        /// search moves on.
        /// </summary>
        public bool Next() {
            while (_componentQueue.Count > 0) {
                T component = _componentQueue.Dequeue();
                if (_predicate(component)) {
                    _current = component;
                    return true;
                }
            }

            while (_searchQueue.Count > 0) {
                Transform parent = _searchQueue.Dequeue();
                T[] components = parent.GetComponents<T>();
                foreach (T component in components) { _componentQueue.Enqueue(component); }
                // Children are queued before this node's components are tested, so returning early
                // still leaves the traversal ready to continue.
                for (int j = 0; (j < parent.childCount); j++) { Transform child = parent.GetChild(j); _searchQueue.Enqueue(child); }
                while (_componentQueue.Count > 0) {
                    T component = _componentQueue.Dequeue();
                    if (_predicate(component)) {
                        _current = component;
                        return true;
                    }
                }
            }

            _current = default(T);
            return false;
        }
    }
    /// <summary>
    /// Works like ComponentFinder but walks up from root through each parent to the top of the
    /// hierarchy, testing root's components first.
    /// </summary>
    public sealed class InParentComponentFinder<T> : IComponentFinder<T>, IFinder {
        private readonly Transform _root;
        private readonly Predicate<T> _predicate;
        private Transform _currentObj;
        private readonly Queue<T> _componentQueue = new Queue<T>();
        private T _current = default(T);
        public InParentComponentFinder(Transform root, Predicate<T> predicate) {
            if (root == null) { throw new ArgumentNullException(nameof(root)); }
            if (predicate == null) { throw new ArgumentNullException(nameof(predicate)); }
            _root = root;
            _predicate = predicate;
            _currentObj = _root;
        }

        object IFinder.Current { get { return _current; } }
        public T Current { get { return _current; } }
        public bool Next() {
            while (_componentQueue.Count > 0) {
                T component = _componentQueue.Dequeue();
                if (_predicate(component)) {
                    _current = component;
                    return true;
                }
            }

            while (_currentObj != null) {
                T[] components = _currentObj.GetComponents<T>();
                foreach (T component in components) { _componentQueue.Enqueue(component); }
                // Advancing before the tests means a later call resumes with any queued components
                // and then the next ancestor, without revisiting this one.
                _currentObj = _currentObj.parent;
                while (_componentQueue.Count > 0) {
                    T component = _componentQueue.Dequeue();
                    if (_predicate(component)) {
                        _current = component;
                        return true;
                    }
                }
            }

            _current = default(T);
            return false;
        }
    }
    /// <summary>
    /// Breadth-first search over root and its descendants that yields the transforms themselves,
    /// including root, when the predicate accepts them.
    /// </summary>
    public sealed class ObjectFinder : IObjectFinder, IFinder {
        private readonly Transform _root;
        private readonly Predicate<Transform> _predicate;
        private Transform _current;
        private readonly Queue<Transform> _searchQueue = new Queue<Transform>();
        public ObjectFinder(Transform root, Predicate<Transform> predicate) {
            if (root == null) { throw new ArgumentNullException(nameof(root)); }
            if (predicate == null) { throw new ArgumentNullException(nameof(predicate)); }
            _root = root;
            _predicate = predicate;
            _searchQueue.Enqueue(_root);
        }

        object IFinder.Current { get { return _current; } }
        public Transform Current { get { return _current; } }
        public bool Next() {
            while (_searchQueue.Count > 0) {
                Transform parent = _searchQueue.Dequeue();
                // Children are queued before the test, so the next call continues below a returned
                // match.
                for (int j = 0; (j < parent.childCount); j++) { Transform child = parent.GetChild(j); _searchQueue.Enqueue(child); }
                if (_predicate(parent)) {
                    _current = parent;
                    return true;
                }
            }

            _current = null;
            return false;
        }
    }
}
