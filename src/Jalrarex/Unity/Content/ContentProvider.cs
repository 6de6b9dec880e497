/*
 * Loads content by path and type through pluggable loaders, lets all callers of one key share a
 * single load, stores loader results in a cache, and passes released objects to pluggable
 * destructors. LoadAsync maps path and type to a ContentKey and a ContentContainer. The container
 * reads from the cache when the cache holds the key, and otherwise uses the first matching loader;
 * it also falls back to the loader if the cache read fails. It then writes loader results to the
 * cache. Each container counts its loads and destroys its object only when that count reaches zero
 * and no cache write is pending. Loads and cache writes go through the optional operation queue
 * when one is given.
 */
using Jalrarex.Async;
using Jalrarex.Unity.Caching;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Jalrarex.Unity.Content
{
    public class ContentProvider : IContentProvider
    {
        private readonly ICache _cache;
        private readonly ICacheKeyProvider _keyProvider;
        /// <summary>
        /// Optional; when it is null, AddToQueue starts each operation immediately instead of
        /// queuing it.
        /// </summary>
        private readonly IAsyncOperationQueue _queue;

        /// <summary>
        /// Duplicates are rejected explicitly in the Register methods. FindLoader and
        /// FindDestructor take the first match in the set's enumeration order, which HashSet does
        /// not tie to registration order.
        /// </summary>
        private readonly ICollection<IObjectLoader> _loaders = new HashSet<IObjectLoader>();
        private readonly ICollection<IObjectDestructor> _destructors = new HashSet<IObjectDestructor>();

        /// <summary>
        /// Holds one container per key. An entry is removed when its container unloads or its load
        /// fails, so a later LoadAsync for that key starts a fresh container and load.
        /// </summary>
        private readonly IDictionary<ContentKey, ContentContainer> _containers = new Dictionary<ContentKey, ContentContainer>();

        /// <summary>
        /// Cache and key provider are required and throw ArgumentNullException when null.
        /// </summary>
        public ContentProvider(ICache cache, ICacheKeyProvider keyProvider, IAsyncOperationQueue queue = null)
        {
            if (cache == null)
            {
                throw new ArgumentNullException("cache");
            }

            if (keyProvider == null)
            {
                throw new ArgumentNullException("keyProvider");
            }

            _cache = cache;
            _keyProvider = keyProvider;
            _queue = queue;
        }

        /// <summary>
        /// A loader the set already contains makes this throw ArgumentException rather than being
        /// ignored.
        /// </summary>
        public void RegisterLoader(IObjectLoader loader)
        {
            if (loader == null)
            {
                throw new ArgumentNullException("loader");
            }

            if (_loaders.Contains(loader))
            {
                throw new ArgumentException("The loader already registered.");
            }
            _loaders.Add(loader);
        }

        /// <summary>
        /// Returns the first loader whose CanLoad accepts the pair, or null. LoadWithLoaderAsync
        /// turns null into a failed operation instead of an exception.
        /// </summary>
        private IObjectLoader FindLoader(string path, Type type)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException("path is null or empty");
            }

            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            foreach (var loader in _loaders)
            {
                if (loader.CanLoad(path, type))
                {
                    return loader;
                }
            }
            return null;
        }

        public void RegisterDestructor(IObjectDestructor destructor)
        {
            if (destructor == null)
            {
                throw new ArgumentNullException("destructor");
            }

            if (_destructors.Contains(destructor))
            {
                throw new ArgumentException("The loader already registered.");
            }
            _destructors.Add(destructor);
        }

        /// <summary>
        /// Path is passed through to CanDestroy unchecked; only the value must be non-null. Returns
        /// null when no destructor claims the value.
        /// </summary>
        private IObjectDestructor FindDestructor(string path, object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            foreach (var destructor in _destructors)
            {
                if (destructor.CanDestroy(path, value))
                {
                    return destructor;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns false when no destructor claims the value, so the object is left alive;
        /// TryUnload does not look at the result.
        /// </summary>
        private bool UnloadObject(ContentKey key, object value)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            var destructor = FindDestructor(key.Path, value);
            if (destructor != null)
            {
                destructor.Destroy(key.Path, value);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Containers call this on themselves after unloading or after a failed load.
        /// </summary>
        private bool Remove(ContentKey contentKey)
        {
            return _containers.Remove(contentKey);
        }

        /// <summary>
        /// With no queue, func runs synchronously and its operation is returned as is; otherwise
        /// the queue's Add decides when func runs and what is returned. Cache writes use this
        /// overload.
        /// </summary>
        private IAsyncOperation AddToQueue(Func<IAsyncOperation> func)
        {
            if (func == null)
            {
                throw new ArgumentNullException("func");
            }

            if (_queue == null)
            {
                return func();
            }
            else
            {
                return _queue.Add(func);
            }
        }

        /// <summary>
        /// Same as the overload above, for operations that carry a result; cache reads and loader
        /// loads use this one.
        /// </summary>
        private IResultAsyncOperation AddToQueue(Func<IResultAsyncOperation> func)
        {
            if (func == null)
            {
                throw new ArgumentNullException("func");
            }

            if (_queue == null)
            {
                return func();
            }
            else
            {
                return _queue.Add(func);
            }
        }

        public IResultAsyncOperation LoadAsync(string path, Type type, object asyncState)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException("path is null or empty");
            }

            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            var cacheKey = _keyProvider.GetCacheKey(path, type);
            var key = new ContentKey(path, cacheKey, type);

            ContentContainer container = null;

            // A missing container is created and registered before loading, so concurrent callers
            // with the same key find it and join it.
            if (!_containers.TryGetValue(key, out container))
            {
                container = new ContentContainer(key, this, _cache);
                _containers.Add(key, container);
            }

            // The container decides between an already finished result, a stored failure, or a
            // pending shared operation.
            return container.LoadAsync(asyncState);
        }

        /// <summary>
        /// Matches on reference equality of the loaded object, and only for completed, error-free
        /// containers. Returns true whenever such a container is found, even if its count stays
        /// above zero and nothing is destroyed yet. If one object sits under two keys, only the
        /// first container found is affected.
        /// </summary>
        public bool Unload(object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            var container = _containers.Values.FirstOrDefault(x => x.IsCompleted && !x.HasError && x.Result == value);
            if (container != null)
            {
                container.Unload();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Unlike Unload, this ignores the container's count. The object is destroyed now, or once
        /// a pending cache write completes.
        /// </summary>
        public bool ForceUnload(object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            var container = _containers.Values.FirstOrDefault(x => x.IsCompleted && !x.HasError && x.Result == value);
            if (container != null)
            {
                container.ForceUnload();
                return true;
            }

            return false;
        }


        public void UnloadAll()
        {
            // The list is copied because ForceUnload removes entries from _containers, which would
            // invalidate an enumerator over the dictionary.
            var containers = new List<ContentContainer>(_containers.Values);
            foreach (var container in containers)
            {
                container.ForceUnload();
            }
        }

        /// <summary>
        /// Identity is CacheKey plus ObjectType only. Path goes along for loaders and destructors
        /// but takes no part in equality or hashing.
        /// </summary>
        private class ContentKey
        {
            private readonly string _path;
            private readonly string _cacheKey;
            private readonly Type _objectType;

            public ContentKey(string path, string cacheKey, Type objectType)
            {
                if (string.IsNullOrEmpty(path))
                {
                    throw new ArgumentException("path is null or empty");
                }
                if (string.IsNullOrEmpty(cacheKey))
                {
                    throw new ArgumentException("cacheKey is null or empty");
                }
                if (objectType == null)
                {
                    throw new ArgumentNullException("objectType");
                }

                _path = path;
                _cacheKey = cacheKey;
                _objectType = objectType;
            }

            public string Path
            {
                get { return _path; }
            }

            public string CacheKey
            {
                get { return _cacheKey; }
            }

            public Type ObjectType
            {
                get { return _objectType; }
            }

            public override int GetHashCode()
            {
                // Uses the same two fields as Equals, so keys that compare equal always hash
                // equally.
                return CacheKey.GetHashCode() ^ ObjectType.GetHashCode();
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                // For a non-ContentKey argument, the as-cast yields null, which the typed overload
                // turns into false.
                return this.Equals(obj as ContentKey);
            }

            public bool Equals(ContentKey other)
            {
                // The cast to object makes this a reference null check instead of recursing into
                // the overloaded ==.
                if ((object)other == null)
                {
                    return false;
                }

                return this.CacheKey == other.CacheKey && this.ObjectType == other.ObjectType;
            }

            public static bool operator ==(ContentKey a, ContentKey b)
            {
                // Covers both arguments being null and both being the same instance.
                if (System.Object.ReferenceEquals(a, b))
                {
                    return true;
                }

                if (((object)a == null) || ((object)b == null))
                {
                    return false;
                }
                return a.Equals(b);
            }

            public static bool operator !=(ContentKey a, ContentKey b)
            {
                return !(a == b);
            }
        }

        /// <summary>
        /// Holds one shared load for a key: its state, its result or error, the callers still
        /// waiting, and the count of loads not yet released.
        /// </summary>
        private class ContentContainer
        {
            private readonly ContentKey _contentKey;
            private readonly ContentProvider _provider;
            private readonly ICache _cache;
            /// <summary>
            /// Each successful or pending LoadAsync raises this; Unload and Abort lower it, and
            /// ForceUnload sets it to zero. TryUnload goes ahead once it is zero or below.
            /// </summary>
            private int _usageCounter;
            private bool _isCompleted;
            private Exception _errorException;
            private object _result;
            /// <summary>
            /// Per-caller operations waiting on the shared load. It is null before the first
            /// pending call and after completion or failure detaches it.
            /// </summary>
            private ICollection<ContainerAsyncOperation> _asyncOperations;
            /// <summary>
            /// The cache read or loader operation in flight. While it is set, new callers only join
            /// instead of starting another load.
            /// </summary>
            private IResultAsyncOperation _loadingAsyncOperation;
            /// <summary>
            /// The pending cache write. TryUnload refuses to proceed while it is set, so an object
            /// is never destroyed mid-write.
            /// </summary>
            private IAsyncOperation _cacheAsyncOperation;

            public ContentContainer(ContentKey contentKey, ContentProvider provider, ICache cache)
            {
                if (contentKey == null)
                {
                    throw new ArgumentNullException("contentKey");
                }
                if (provider == null)
                {
                    throw new ArgumentNullException("provider");
                }
                if (cache == null)
                {
                    throw new ArgumentNullException("cache");
                }

                _contentKey = contentKey;
                _provider = provider;
                _cache = cache;
            }

            public ContentKey ContentKey
            {
                get { return _contentKey; }
            }

            public bool IsCompleted
            {
                get { return _isCompleted; }
            }

            public Exception ErrorException
            {
                get { return _errorException; }
            }

            public bool HasError
            {
                get { return _errorException != null; }
            }

            public object Result
            {
                get { return _result; }
            }

            private void NotifyProgress(float progress)
            {
                if (_asyncOperations == null)
                {
                    return;
                }

                // Iterates a copy so a handler that aborts, and so removes itself from the list,
                // does not break the loop.
                var operations = new List<ContainerAsyncOperation>(_asyncOperations);
                foreach (var operation in operations)
                {
                    operation.NotifyProgress(progress);
                }
            }

            /// <summary>
            /// Removing the container first means the failed entry is not served again; the next
            /// LoadAsync for the key builds a new container and retries.
            /// </summary>
            private void NotifyError(Exception errorException)
            {
                _provider.Remove(_contentKey);

                if (_asyncOperations == null)
                {
                    return;
                }

                // The list is detached before notifying, so an Abort raised from a handler finds
                // no list and does not call Unload for an operation that is already finishing.
                var operations = _asyncOperations;
                _asyncOperations = null;
                foreach (var operation in operations)
                {
                    operation.NotifyError(errorException);
                }
            }

            private void NotifyComplete(object result)
            {
                if (_asyncOperations == null)
                {
                    return;
                }

                // Same detaching as in NotifyError. After this, a completed container answers
                // LoadAsync directly with its stored result.
                var operations = _asyncOperations;
                _asyncOperations = null;
                foreach (var operation in operations)
                {
                    operation.NotifyComplete(result);
                }
            }

            private void OnUnloaded()
            {
                _provider.Remove(_contentKey);
            }

            /// <summary>
            /// Retries an unload that TryUnload refused while the cache write was pending; it drops
            /// the container if the count has reached zero.
            /// </summary>
            private void OnCacheCompleted()
            {
                if (TryUnload())
                {
                    OnUnloaded();
                }
            }

            private void LoadingAsyncOperation_ProgressChanged(object sender, ProgressEventArgs e)
            {
                NotifyProgress(e.Progress);
            }

            /// <summary>
            /// A cache hit completes callers without writing back to the cache. A non-abort error
            /// is logged and the loader is tried instead. After an abort nothing more happens,
            /// because TryUnload has already dropped the container.
            /// </summary>
            private void LoadingFromCacheAsyncOperation_Completed(object sender, EventArgs e)
            {
                var op = (IResultAsyncOperation)sender;
                op.ProgressChanged -= LoadingAsyncOperation_ProgressChanged;
                op.Completed -= LoadingFromCacheAsyncOperation_Completed;

                Exception errorException = op.ErrorException;

                if (errorException == null)
                {
                    // Loaded from cache
                    _result = op.Result;
                    _isCompleted = true;
                    NotifyComplete(_result);
                }
                else
                {
                    // An AbortedException or a subclass means TryUnload aborted this read; in that
                    // case no fallback load is started.
                    var isAborted = typeof(AbortedException).IsAssignableFrom(errorException.GetType());
                    if (!isAborted)
                    {
                        Debug.LogException(errorException);

                        // Try to load using loader
                        _loadingAsyncOperation = _provider.AddToQueue(LoadWithLoaderAsync);
                        _loadingAsyncOperation.ProgressChanged += LoadingAsyncOperation_ProgressChanged;
                        _loadingAsyncOperation.Completed += LoadingAsyncOperation_Completed;
                    }
                }

                // After a fallback, the field already holds the new loader operation. This
                // comparison fails then, so the new operation is not cleared.
                if (op == _loadingAsyncOperation)
                {
                    _loadingAsyncOperation = null;
                }

                op.Dispose();
            }

            /// <summary>
            /// Write errors are only logged, since callers already have their result. The field is
            /// cleared before OnCacheCompleted because TryUnload refuses while it is set.
            /// </summary>
            private void CacheAsyncOperation_Completed(object sender, EventArgs e)
            {
                var op = (IAsyncOperation)sender;
                op.Completed -= CacheAsyncOperation_Completed;

                var errorException = op.ErrorException;
                if (errorException != null)
                {
                    Debug.LogException(errorException);
                }

                if (op == _cacheAsyncOperation)
                {
                    _cacheAsyncOperation = null;
                }

                op.Dispose();

                OnCacheCompleted();
            }

            /// <summary>
            /// On success the cache write is started before callers are notified. An Unload issued
            /// from a completion handler therefore finds the write pending and waits for it.
            /// </summary>
            private void LoadingAsyncOperation_Completed(object sender, EventArgs e)
            {
                var op = (IResultAsyncOperation)sender;
                op.ProgressChanged -= LoadingAsyncOperation_ProgressChanged;
                op.Completed -= LoadingAsyncOperation_Completed;

                _errorException = op.ErrorException;

                if (_errorException == null)
                {
                    // Save to cache
                    _result = op.Result;
                    _cacheAsyncOperation = _provider.AddToQueue(AddToCacheAsync);
                    _cacheAsyncOperation.Completed += CacheAsyncOperation_Completed;
                }

                // Bad or good
                _isCompleted = true;

                // A failed load reports to every waiting caller and removes the container, through
                // NotifyError.
                if (_errorException != null)
                {
                    NotifyError(_errorException);
                }
                else
                {
                    NotifyComplete(_result);
                }

                if (op == _loadingAsyncOperation)
                {
                    _loadingAsyncOperation = null;
                }

                op.Dispose();
            }

            /// <summary>
            /// Runs when the queue reaches it, storing _result under the key's cache key.
            /// </summary>
            private IAsyncOperation AddToCacheAsync()
            {
                return _cache.AddAsync(_contentKey.CacheKey, _result, null);
            }

            private IResultAsyncOperation LoadFromCacheAsync()
            {
                return _cache.GetAsync(_contentKey.CacheKey, _contentKey.ObjectType, null);
            }

            /// <summary>
            /// When no loader matches, an already failed operation is returned. The error then
            /// flows through LoadingAsyncOperation_Completed like any failed load, with the message
            /// "Unsupported type: " plus the type's full name.
            /// </summary>
            private IResultAsyncOperation LoadWithLoaderAsync()
            {
                var loader = _provider.FindLoader(_contentKey.Path, _contentKey.ObjectType);
                if (loader == null)
                {
                    var exception = new InvalidOperationException("Unsupported type: " + _contentKey.ObjectType.FullName);
                    return Jalrarex.Async.AsyncOperation.FromErrorResult(exception, null);
                }

                return loader.LoadAsync(_contentKey.Path, _contentKey.ObjectType, null);
            }

            /// <summary>
            /// A finished success raises the count and returns a completed operation; a finished
            /// failure returns a failed one without counting. Otherwise the caller joins the shared
            /// load, and the load starts if none is in flight. Example: three calls before
            /// completion give a count of 3, three caller operations and one underlying load.
            /// </summary>
            public IResultAsyncOperation LoadAsync(object asyncState)
            {
                if (_isCompleted)
                {
                    if (_errorException != null)
                    {
                        return Jalrarex.Async.AsyncOperation.FromErrorResult(_errorException, asyncState);
                    }
                    else
                    {
                        _usageCounter++;
                        return Jalrarex.Async.AsyncOperation.FromResult(_result, asyncState);
                    }
                }

                _usageCounter++;
                var asyncOperation = new ContainerAsyncOperation(this, asyncState);

                if (_asyncOperations == null)
                {
                    _asyncOperations = new List<ContainerAsyncOperation>();
                }
                _asyncOperations.Add(asyncOperation);

                if (_loadingAsyncOperation == null)
                {
                    // Contains is checked synchronously here. If the later read fails anyway,
                    // LoadingFromCacheAsyncOperation_Completed falls back to the loader.
                    if (_cache.Contains(_contentKey.CacheKey))
                    {
                        _loadingAsyncOperation = _provider.AddToQueue(LoadFromCacheAsync);
                        _loadingAsyncOperation.ProgressChanged += LoadingAsyncOperation_ProgressChanged;
                        _loadingAsyncOperation.Completed += LoadingFromCacheAsyncOperation_Completed;
                    }
                    else
                    {
                        _loadingAsyncOperation = _provider.AddToQueue(LoadWithLoaderAsync);
                        _loadingAsyncOperation.ProgressChanged += LoadingAsyncOperation_ProgressChanged;
                        _loadingAsyncOperation.Completed += LoadingAsyncOperation_Completed;
                    }
                }

                return asyncOperation;
            }

            /// <summary>
            /// Returns true when the container may be dropped. A finished success is handed to a
            /// destructor and a finished failure needs nothing. A load still running is aborted.
            /// </summary>
            private bool TryUnload()
            {
                if (_usageCounter > 0) // Wait for as many Unloading operations as there are loads
                {
                    return false;
                }

                if (_cacheAsyncOperation != null)
                {
                    return false;
                }

                if (_isCompleted)
                {
                    if (_errorException == null)
                    {
                        _provider.UnloadObject(_contentKey, _result);
                    }
                }
                else
                {
                    if (_loadingAsyncOperation != null)
                    {
                        _loadingAsyncOperation.Abort();
                    }
                }

                return true;
            }

            /// <summary>
            /// Example: after two loads the count is 2; the first Unload brings it to 1 and returns
            /// false, and the second brings it to 0, destroys the object, removes the container and
            /// returns true.
            /// </summary>
            public bool Unload()
            {
                _usageCounter--;

                if (TryUnload())
                {
                    OnUnloaded();
                    return true;
                }

                return false;
            }

            /// <summary>
            /// The count is zeroed, but a pending cache write still blocks the unload; CacheAsync
            /// completion then finishes it through OnCacheCompleted.
            /// </summary>
            public void ForceUnload()
            {
                _usageCounter = 0;

                if (TryUnload())
                {
                    OnUnloaded();
                }
            }

            /// <summary>
            /// If the operation was still waiting, its share of the count is given back through
            /// Unload. Giving back the last share aborts the shared load and drops the container.
            /// The caller's operation always receives an AbortedException.
            /// </summary>
            private void Abort(ContainerAsyncOperation asyncOperation)
            {
                if (_asyncOperations != null)
                {
                    if (_asyncOperations.Remove(asyncOperation))
                    {
                        Unload();
                    }
                }

                asyncOperation.NotifyError(new AbortedException());
            }

            /// <summary>
            /// Each caller gets its own operation. Aborting one routes to the container, so the
            /// shared load is cancelled only when no other caller still waits.
            /// </summary>
            private class ContainerAsyncOperation : ResultAsyncOperationBase
            {
                private readonly ContentContainer _container;

                public ContainerAsyncOperation(ContentContainer container, object asyncState)
                    : base(asyncState)
                {
                    if (container == null)
                    {
                        throw new ArgumentNullException("container");
                    }

                    _container = container;
                }

                public void NotifyProgress(float progress)
                {
                    base.NotifyProgress(progress);
                }

                public void NotifyError(Exception errorException)
                {
                    Error(errorException);
                }

                public void NotifyComplete(object result)
                {
                    Complete(result);
                }

                public override void Abort()
                {
                    _container.Abort(this);
                }
            }
        }
    }
}
