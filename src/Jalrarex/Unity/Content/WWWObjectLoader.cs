/*
 * Downloads content through the engine's WWW class for file, http, https, ftp and jar URLs. It
 * turns the data into bytes, text, a texture or an audio clip, according to the requested type.
 * LoadAsync maps the type, then runs LoadObjectAsync as a coroutine on the shared CoroutineHost.
 * The coroutine reports progress, abort and the result through the operation handle. Bytes forming
 * a valid ASTC image are uploaded as raw texture data; other textures use the engine's decoder.
 * The class also destroys the textures and audio clips it can load.
 */
using Jalrarex.Async;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Jalrarex.Unity.Content
{
    public class WWWObjectLoader : IObjectLoader, IObjectDestructor
    {
        /// <summary>
        /// Example: progress moving from 0.5 to 0.50005 is not reported, while a move to 0.5002 is.
        /// </summary>
        private const float ProgressNotifyThreshold = 0.0001f;
        private static readonly ICollection<string> SupportedUrlSchemes = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase) { "file", "http", "https", "ftp", "jar" };

        /// <summary>
        /// Lookup is by exact type, so a base type such as Texture or a subclass is not found, and
        /// CanLoad rejects it.
        /// </summary>
        private static readonly IDictionary<Type, ObjectType> SupportedTypes = new Dictionary<Type, ObjectType>()
        {
            { typeof(byte[]), ObjectType.Binary },
            { typeof(string), ObjectType.Text },
            { typeof(UnityEngine.Texture2D), ObjectType.Texture },
            { typeof(UnityEngine.AudioClip), ObjectType.AudioClip },
        };

        public WWWObjectLoader() { }

        /// <summary>
        /// Runs as a coroutine and always ends with exactly one Error or Complete call on the
        /// handle, unless it is stopped from outside.
        /// </summary>
        private static IEnumerator LoadObjectAsync(string path, ObjectType type, IResultAsyncOperationHandle handle)
        {
            // Waits one frame first, so the request starts on a later frame than the one LoadAsync
            // returned in.
            yield return null;

            // The WWW class stores large data inside it.
            // WWW instance should disposed (call Dispose method) when all result is taked.

            Exception errorException = null;

            float progress = 0;
            // The using block disposes the request whenever the coroutine leaves it, including
            // after an abort and on yield break.
            using (var www = new WWW(path))
            {
                // Load asynchronous
                while (!www.isDone)
                {
                    // An abort stops polling; the error checks below then report the
                    // AbortedException.
                    if (handle.IsAbortRequired)
                    {
                        errorException = new AbortedException();
                        break;
                    }

                    var actualProgress = www.progress;
                    if (Mathf.Abs(actualProgress - progress) > ProgressNotifyThreshold)
                    {
                        progress = actualProgress;
                        handle.Progress(progress);
                    }

                    yield return null;
                }

                // Check for errors
                if (errorException == null && !string.IsNullOrEmpty(www.error))
                {
                    errorException = new Exception(www.error);
                }

                object result = null;

                if (errorException == null)
                {
                    // Switch object types
                    switch (type)
                    {
                        case ObjectType.Binary:
                            result = www.bytes;
                            break;
                        case ObjectType.Text:
                            result = www.text;
                            break;
                        case ObjectType.Texture:
                        {
                            var buff = www.bytes;
                            // The downloaded bytes are checked for an ASTC image before letting
                            // the engine decode them.
                            var astcData = new ASTCImageData(buff);

                            if (!astcData.IsValidASTCImage())
                            {
                                result = www.texture;
                                break;
                            }

                            var astcFormat = astcData.GetASTCFormat();
                            var dim = astcData.GetASTCDimensions();
                            // Width, height and format come from the ASTC data. The texture has no
                            // mipmap chain and its linear flag is false.
                            var tex = new Texture2D(dim[0], dim[1], astcFormat.Value, false, false);
                            try
                            {
                                tex.LoadRawTextureData(astcData.GetRawPixelData());
                                tex.Apply();
                            }
                            catch (Exception ex)
                            {
                                // Upload failures are captured, so the half-built texture is
                                // destroyed and the handle receives the error.
                                errorException = ex;
                            }

                            if( errorException != null )
                            {
                                Debug.LogError(errorException.Message);
                                if( tex != null )
                                {
                                    UnityEngine.Object.Destroy(tex);
                                    tex = null;
                                }
                            }
                            else
                                result = tex;
                        }
                            break;
                        case ObjectType.AudioClip:
                            // Decodes as MPEG audio, as a 2D clip that is not streamed.
                            result = www.GetAudioClip(false, false, AudioType.MPEG);
                            break;
                        // Reached for Unknown and Movie; Unknown is already rejected by LoadAsync.
                        default:
                            errorException = new InvalidOperationException("Unsupported object type: " + type);
                            break;
                    }
                }

                if (errorException != null)
                {
                    handle.Error(errorException);
                    yield break;
                }

                handle.Complete(result);
            }
        }

        private static ObjectType GetObjectType(Type type)
        {
            ObjectType objectType;
            if (SupportedTypes.TryGetValue(type, out objectType))
            {
                return objectType;
            }

            return ObjectType.Unknown;
        }

        private static bool SupportedPath(string path)
        {
            Uri uri;
            if (!Uri.TryCreate(path, UriKind.Absolute, out uri))
            {
                return false;
            }

            if (!uri.IsAbsoluteUri)
            {
                return false;
            }

            return SupportedUrlSchemes.Contains(uri.Scheme);
        }

        public bool CanLoad(string path, Type type)
        {
            return SupportedPath(path) && (GetObjectType(type) != ObjectType.Unknown);
        }

        /// <summary>
        /// Throws InvalidOperationException when no CoroutineHost is available or the type is
        /// unsupported. The path's scheme is not checked again here.
        /// </summary>
        public IResultAsyncOperation LoadAsync(string path, Type type, object asyncState)
        {
            var coroutineHost = CoroutineHost.Current;
            if (coroutineHost == null)
            {
                throw new InvalidOperationException();
            }

            var objectType = GetObjectType(type);
            if (objectType == ObjectType.Unknown)
            {
                throw new InvalidOperationException();
            }

            return coroutineHost.ExecuteAsync(new ResultAsyncOperationRoutine(handle => LoadObjectAsync(path, objectType, handle)), asyncState);
        }

        /// <summary>
        /// Claims engine objects of supported types only, since Destroy accepts only engine
        /// objects.
        /// </summary>
        public bool CanDestroy(string path, object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // byte[] and string values fail the engine-object test, so only Texture2D and
            // AudioClip values pass.
            var valueType = value.GetType();
            return value is UnityEngine.Object && CanLoad(path, valueType);
        }

        public void Destroy(string path, object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            var obj = value as UnityEngine.Object;
            if (obj == null)
            {
                throw new InvalidOperationException();
            }

            UnityEngine.Object.Destroy(obj);
        }

        private enum ObjectType
        {
            /// <summary>
            /// GetObjectType returns this for any type missing from SupportedTypes.
            /// </summary>
            Unknown = 0,

            Binary,

            Text,

            Texture,

            AudioClip,

            Movie,
        }
    }
}
