/*
 * Keeps a keyed cache of assets of type T that are loaded asynchronously through
 * MELLENIAContentProvider, with in-flight loads and finished assets held in separate maps. A load
 * request is answered at once from the loaded map, or joins an in-flight operation by adding its
 * callback to that operation's state, or else starts a new operation. When an operation completes,
 * the handler takes it out of the in-flight map. On success the handler stores the asset and runs
 * the queued callbacks; on failure it logs and starts the load again. Unloading aborts matching
 * in-flight operations and releases loaded assets through the provider, and disposal unloads
 * everything.
 */
using System;
using System.Linq;
using Jalrarex;
using Jalrarex.Async;
using Object = UnityEngine.Object;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MELLENIA.Cache
{
    public class AssetsContainer<T> : DisposableObject where T : class
    {
        /// <summary>
        /// Per-key state passed to the provider as the operation's AsyncState, so the completion
        /// handler and later requesters can recover the key and the pending callbacks from the
        /// operation alone.
        /// </summary>
        private class AsyncState<TAsset>
        {
            private readonly string _key;

            /// <summary>
            /// Created on first use; a HashSet means adding an equal delegate twice still invokes
            /// it only once.
            /// </summary>
            private ICollection<AssetLoadingCallback<TAsset>> _callbacks;

            public AsyncState(string key)
            {
                if (string.IsNullOrEmpty(key))
                    throw new ArgumentNullException("key");

                _key = key;
            }

            public string Key
            {
                get { return _key; }
            }

            public void AddCallback(AssetLoadingCallback<TAsset> callback)
            {
                if (callback == null)
                    throw new ArgumentNullException("callback");

                if (_callbacks == null)
                    _callbacks = new HashSet<AssetLoadingCallback<TAsset>>();

                _callbacks.Add(callback);
            }

            public void InvokeCallbacks(TAsset asset)
            {
                if (_callbacks == null)
                    return;

                // The set is detached before invoking, so a callback that adds callbacks does not
                // change the collection being enumerated, and a second call finds nothing to run.
                var callbacks = _callbacks;
                _callbacks = null;

                foreach (var callback in callbacks)
                {
                    // Each callback runs in its own try block, so one that throws is logged and
                    // the rest still run.
                    try
                    {
                        callback.Invoke(_key, asset);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogException(ex);
                    }
                }
            }
        }

        /// <summary>
        /// On success a key moves from here to _loadedAssets, and LoadAsset returns early for
        /// loaded keys, so a key is not left in both maps.
        /// </summary>
        private readonly IDictionary<string, IResultAsyncOperation> _loadingOperations =
            new Dictionary<string, IResultAsyncOperation>();

        private readonly IDictionary<string, T> _loadedAssets = new Dictionary<string, T>();

        public AssetsContainer()
        {
        }

        public int Count
        {
            get { return _loadedAssets.Count; }
        }

        public bool Contains(string key)
        {
            return _loadedAssets.ContainsKey(key);
        }

        public T GetAsset(string key)
        {
            var result = default(T);
            if (_loadedAssets.TryGetValue(key, out result))
                return result;

            return null;
        }

        public bool IsLoading(string key)
        {
            return _loadingOperations.ContainsKey(key);
        }

        /// <summary>
        /// The operation is added to the map before subscribing, so the completion handler can find
        /// and remove its key.
        /// </summary>
        private void LoadAsset(AsyncState<T> state)
        {
            var operation = MELLENIAContentProvider.Instance.LoadAsync(state.Key, typeof(T), state);
            _loadingOperations.Add(state.Key, operation);
            operation.Completed += AsyncOperation_Completed;
        }

        public void LoadAsset(string key, AssetLoadingCallback<T> callback)
        {
            if (string.IsNullOrEmpty(key))
                throw new ArgumentNullException("key");

            // Here the callback runs synchronously, before LoadAsset returns; in the other two
            // branches it runs later, on completion.
            if (_loadedAssets.ContainsKey(key))
            {
                if (callback != null)
                    callback(key, _loadedAssets[key]);

                return;
            }

            if (_loadingOperations.ContainsKey(key))
            {
                if (callback != null)
                {
                    var asyncOperation = _loadingOperations[key];
                    // The cast holds because every operation in the map was started by the private
                    // LoadAsset with an AsyncState<T>.
                    var asyncState = (AsyncState<T>) asyncOperation.AsyncState;
                    asyncState.AddCallback(callback);
                }

                return;
            }

            var newAsyncState = new AsyncState<T>(key);
            if (callback != null)
                newAsyncState.AddCallback(callback);

            LoadAsset(newAsyncState);
        }

        private void AsyncOperation_Completed(object sender, EventArgs e)
        {
            var asyncOperation = (IResultAsyncOperation) sender;
            asyncOperation.Completed -= AsyncOperation_Completed;
            var asyncState = (AsyncState<T>) asyncOperation.AsyncState;
            // Remove returns false when the key is no longer tracked; a successful result of such
            // an operation has no owner and is released back to the provider.
            if (_loadingOperations.Remove(asyncState.Key))
            {
                var exception = asyncOperation.ErrorException;
                if (exception != null)
                {
                    Debug.LogWarning(exception);
                    // The load is retried with the same state object, so the callbacks queued so
                    // far stay attached.
                    LoadAsset(asyncState);
                }
                else
                {
                    var asset = (T) asyncOperation.Result;
                    _loadedAssets.Add(asyncState.Key, asset);
                    asyncState.InvokeCallbacks(asset);
                }
            }
            else if (asyncOperation.ErrorException == null)
            {
                var asset = (T) asyncOperation.Result;
                UnloadAsset(asset);
            }

            // The operation is disposed on every path once it has been handled.
            asyncOperation.Dispose();
        }

        private void AbortLoading(IResultAsyncOperation asyncOperation)
        {
            if (asyncOperation == null)
                throw new ArgumentNullException("asyncOperation");

            // Unsubscribing first keeps the completion handler from running for an operation that
            // is being aborted; its queued callbacks are never invoked.
            asyncOperation.Completed -= AsyncOperation_Completed;
            asyncOperation.Abort();
            asyncOperation.Dispose();
        }

        private bool UnloadAsset(T asset)
        {
            if (asset == null)
                throw new ArgumentNullException("asset");

            return MELLENIAContentProvider.Instance.Unload(asset);
        }

        /// <summary>
        /// The count covers aborted loads plus released assets. For example, with "ui/a" loading
        /// and "ui/b" and "fx/c" loaded, a predicate matching the "ui/" prefix aborts one load,
        /// releases one asset and returns 2. Keys are copied to lists first, so the dictionaries
        /// can be changed while looping.
        /// </summary>
        public int Unload(Predicate<string> predicate)
        {
            if (predicate == null)
                throw new ArgumentNullException("predicate");

            var unloaded = 0;
            var loadingOperations = new List<string>(_loadingOperations.Keys);
            foreach (var key in loadingOperations)
            {
                if (!predicate(key))
                    continue;

                IResultAsyncOperation asyncOperation = null;
                if (!_loadingOperations.TryGetValue(key, out asyncOperation))
                    continue;

                _loadingOperations.Remove(key);
                AbortLoading(asyncOperation);
                unloaded++;
            }

            var loadedKeys = new List<string>(_loadedAssets.Keys);
            foreach (var key in loadedKeys)
            {
                if (!predicate(key))
                    continue;

                var asset = default(T);
                if (!_loadedAssets.TryGetValue(key, out asset))
                    continue;

                _loadedAssets.Remove(key);
                // The provider's result is ignored, so the count reflects removals from this
                // container.
                UnloadAsset(asset);
                unloaded++;
            }

            return unloaded;
        }

        public bool Unload(string key)
        {
            // Returns true if the key was either loading or loaded.
            return Unload(x => x == key) > 0;
        }

        public int UnloadAll()
        {
            var unloaded = 0;
            var loadingOperations = new List<IResultAsyncOperation>(_loadingOperations.Values);
            // Both maps are cleared before the aborts and releases run, and the return value is
            // the combined size of the two snapshots.
            _loadingOperations.Clear();
            foreach (var asyncOperation in loadingOperations)
            {
                AbortLoading(asyncOperation);
            }

            unloaded += loadingOperations.Count();
            var loadedAssets = new List<T>(_loadedAssets.Values);
            _loadedAssets.Clear();
            foreach (var asset in loadedAssets)
            {
                UnloadAsset(asset);
            }

            unloaded += loadedAssets.Count();

            return unloaded;
        }

        protected override void DisposeManagedResources()
        {
            base.DisposeManagedResources();

            // On disposal, every pending load is aborted and every loaded asset is released.
            UnloadAll();
        }
    }
}
