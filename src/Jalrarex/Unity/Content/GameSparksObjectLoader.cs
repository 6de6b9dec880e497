/*
 * Loads content by GameSparks downloadable short code. A GetDownloadableRequest resolves the short
 * code to a URL, and a WWWObjectLoader then fetches that URL as the requested type.
 * _AsyncOperation chains the two steps and completes once, with either the loaded value or the
 * first error; an abort ends it early, and any later callback is ignored. CanLoad accepts only
 * non-absolute paths and four exact result types. CanDestroy and Destroy release only the results
 * that are Unity objects.
 */
using Jalrarex.Async;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using System;
using UnityEngine;

namespace Jalrarex.Unity.Content
{
    public class GameSparksObjectLoader : IObjectLoader, IObjectDestructor
    {
                /// <summary>
                /// Matched by exact type equality in CanLoad, so a subclass of one of these types
                /// is not accepted.
                /// </summary>
                private static readonly Type[] SupportedTypes = { typeof(byte[]), typeof(string), typeof (Texture2D), typeof(AudioClip) };

                /// <summary>
                /// Owns one request and at most one inner load at a time. Each callback checks
                /// IsCompleted first, so the operation finishes only once.
                /// </summary>
                private class _AsyncOperation : ResultAsyncOperationBase
                {
                        private readonly string _shortCode;
                        private readonly Type _type;
                        private readonly GetDownloadableRequest _request;
                        private GetDownloadableResponse _response;
                        /// <summary>
                        /// Each operation gets its own loader. The resolved URL is passed to it
                        /// with a null async state.
                        /// </summary>
                        private readonly IObjectLoader _internalLoader = new WWWObjectLoader();
                        private IResultAsyncOperation _asyncOperation;

                        public _AsyncOperation(string shortCode, Type type, object asyncState)
                            : base(asyncState)
                        {
                                if (String.IsNullOrEmpty(shortCode))
                                {
                                        throw new ArgumentException("shortCode is null or empty");
                                }

                                if (type == null)
                                {
                                        throw new ArgumentNullException("type");
                                }

                                _shortCode = shortCode;
                                _type = type;

                                // The request is sent as soon as the operation is constructed, so
                                // LoadAsync starts work immediately.
                                _request = new GetDownloadableRequest().SetShortCode(_shortCode);
                                _request.Send(HandleResponse);
                        }

                        private void HandleResponse(GetDownloadableResponse response)
                        {
                                // After an abort the operation is already completed, so a late
                                // response is dropped here instead of starting a download.
                                if (IsCompleted)
                                {
                                        return;
                                }

                                _response = response;

                                var error = _response.GetErrorException();
                                if (error != null)
                                {
                                        Error(error);
                                        return;
                                }

                                _asyncOperation = _internalLoader.LoadAsync(_response.Url, _type, null);
                                _asyncOperation.Completed += AsyncOperation_Completed;
                        }

                        private void AsyncOperation_Completed(object sender, EventArgs e)
                        {
                                var asyncOperation = (IResultAsyncOperation)sender;
                                // The handler detaches first, and the inner operation is disposed
                                // at the end on every path, including a stale or aborted one.
                                asyncOperation.Completed -= AsyncOperation_Completed;

                                // If Abort has cleared the field, the sender no longer matches the
                                // current inner operation. In that case it is only disposed and
                                // its result is not forwarded.
                                if (asyncOperation == _asyncOperation && !IsCompleted)
                                {
                                        _asyncOperation = null;

                                        var error = asyncOperation.ErrorException;
                                        if (error != null)
                                        {
                                                Error(error);
                                        }
                                        else
                                        {
                                                Complete(asyncOperation.Result);
                                        }
                                }

                                asyncOperation.Dispose();
                        }

                        public override void Abort()
                        {
                                // Error is raised before the inner load is aborted. IsCompleted is
                                // therefore already true when the inner Completed event fires.
                                Error(new AbortedException());

                                if (_asyncOperation != null)
                                {
                                        _asyncOperation.Abort();
                                        _asyncOperation = null;
                                }
                        }
                }

                public GameSparksObjectLoader()
                {
                }

                public bool CanLoad(string path, Type type)
                {
                        Uri uri;
                        // A path that parses as an absolute URI is rejected. A bare short code
                        // parses as relative, and a string that does not parse at all also falls
                        // through to the type check.
                        if (Uri.TryCreate(path, UriKind.RelativeOrAbsolute, out uri) && uri.IsAbsoluteUri )
                        {
                                return false;
                        }

                        return Array.Exists(SupportedTypes, x => x == type);
                }

                public IResultAsyncOperation LoadAsync(string path, Type type, object asyncState)
                {
                        return new _AsyncOperation(path, type, asyncState);
                }

                public bool CanDestroy(string path, object value)
                {
                        if (value == null)
                        {
                                throw new ArgumentNullException("value");
                        }

                        var type = value.GetType();
                        // Uses the runtime type together with the UnityEngine.Object test, so only
                        // Texture2D and AudioClip values qualify.
                        return value is UnityEngine.Object && CanLoad(path, type);
                }

                public void Destroy(string path, object value)
                {
                        if (value == null)
                        {
                                throw new ArgumentNullException("value");
                        }

                        // Only Unity objects can be destroyed here; a byte array or string throws,
                        // and CanDestroy rejects those types.
                        var obj = value as UnityEngine.Object;
                        if (obj == null)
                        {
                                throw new InvalidOperationException();
                        }

                        // Unity defers Object.Destroy, so the object is removed after the current
                        // Update loop rather than during this call.
                        UnityEngine.Object.Destroy(obj);
                }
        }
}
