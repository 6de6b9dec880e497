/*
 * Runs one coroutine-based async operation on a MonoBehaviour and ties the operation's lifetime to
 * the component. ExecuteAsync wraps the routine delegate in one of three handle classes, and
 * StartExecute subscribes to the handle's events and calls Start. Start asks the delegate for an
 * IEnumerator built around the handle and runs it with StartCoroutine on this worker. Progress
 * reported through the handle is mirrored into the serialized _progress field, and on completion
 * the worker unsubscribes and, by default, destroys itself. Destroying the worker early fails the
 * unfinished operation, and disposing the handle destroys the worker.
 */
using Jalrarex.Async;
using System;
using UnityEngine;

namespace Jalrarex.Unity
{
    public sealed class CoroutineWorker : MonoBehaviour
    {
        /// <summary>
        /// When true, Destroy also removes the GameObject, as it does for workers made by the
        /// parameterless Create.
        /// </summary>
        public bool destroyParent;

        /// <summary>
        /// Holds the last reported progress, shown in the inspector with a 0..1 range.
        /// </summary>
        [SerializeField, ProgressProperty(0.0f, 1.0f)]
        private float _progress;

        /// <summary>
        /// When cleared, the component stays after the operation finishes; disposing the handle
        /// still destroys it.
        /// </summary>
        public bool destroyOnCompleted = true;

        /// <summary>
        /// Set once by StartExecute and never cleared, so a second ExecuteAsync on the same worker
        /// throws InvalidOperationException even after the first operation has finished.
        /// </summary>
        private CoroutineWorker.ICoroutineAsyncOperationHandle _handle;

        /// <summary>
        /// Adds a worker to an existing object; with destroyParent false, only the component is
        /// removed when the worker is destroyed.
        /// </summary>
        public static CoroutineWorker Create(GameObject parent, bool destroyParent = false)
        {
            var executor = parent.AddComponent<CoroutineWorker>();
            executor.destroyParent = destroyParent;

            return executor;
        }

        /// <summary>
        /// Makes a dedicated GameObject that is destroyed together with the worker.
        /// </summary>
        public static CoroutineWorker Create()
        {
            var parent = new GameObject("CoroutineExecutor");
            return CoroutineWorker.Create(parent, true);
        }

        /// <summary>
        /// Subscribes before Start because StartCoroutine runs the routine up to its first yield,
        /// and the routine may report progress or finish during that call.
        /// </summary>
        private void StartExecute(ICoroutineAsyncOperationHandle handle)
        {
            if (handle == null)
                throw new ArgumentNullException("handle");

            if (_handle != null)
                throw new InvalidOperationException();

            _handle = handle;
            _handle.ProgressChanged += Handle_ProgressChanged;
            _handle.Completed += Handle_Completed;
            _handle.Start();
        }

        /// <summary>
        /// Each overload builds the matching handle kind and returns it as the caller's operation;
        /// this one is for routines with no result.
        /// </summary>
        public IAsyncOperation ExecuteAsync(AsyncOperationRoutine routine, object asyncState)
        {
            if (routine == null)
                throw new ArgumentNullException("routine");

            if (_handle != null)
                throw new InvalidOperationException();

            var handle = new CoroutineWorker.CoroutineAsyncOperationHandle(
                this, routine, asyncState);
            StartExecute(handle);

            return handle;
        }

        /// <summary>
        /// Variant for a routine whose result is untyped.
        /// </summary>
        public IResultAsyncOperation ExecuteAsync(ResultAsyncOperationRoutine routine, object asyncState)
        {
            if (routine == null)
                throw new ArgumentNullException("routine");

            if (_handle != null)
                throw new InvalidOperationException();

            var handle = new CoroutineWorker.CoroutineResultAsyncOperationHandle(
                this, routine, asyncState);
            StartExecute(handle);

            return handle;
        }

        /// <summary>
        /// Typed-result variant, in which the routine receives an
        /// IResultAsyncOperationHandle&lt;T&gt;.
        /// </summary>
        public IResultAsyncOperation<T> ExecuteAsync<T>(ResultAsyncOperationRoutine<T> routine, object asyncState)
        {
            if (routine == null)
                throw new ArgumentNullException("routine");

            if (_handle != null)
                throw new InvalidOperationException();

            var handle = new CoroutineWorker.CoroutineResultAsyncOperationHandle<T>(
                this, routine, asyncState);
            StartExecute(handle);

            return handle;
        }

        private void Handle_ProgressChanged(object sender, ProgressEventArgs e)
        {
            _progress = e.Progress;
        }

        /// <summary>
        /// Unsubscribes so the handle no longer calls back into a worker that may be destroyed.
        /// _handle itself is kept, which keeps the worker from being reused.
        /// </summary>
        private void Handle_Completed(object sender, EventArgs e)
        {
            _handle.ProgressChanged -= Handle_ProgressChanged;
            _handle.Completed -= Handle_Completed;
            if (destroyOnCompleted)
            {
                Destroy();
            }
        }

        /// <summary>
        /// Unity stops a MonoBehaviour's coroutines when it is destroyed, so an unfinished
        /// operation could never complete; it is failed with ObjectDestroyedException instead.
        /// After a normal completion IsCompleted is true and nothing happens.
        /// </summary>
        private void OnDestroy()
        {
            if ((_handle != null) && (!_handle.IsCompleted))
            {
                _handle.Error(new ObjectDestroyedException());
            }
        }

        /// <summary>
        /// Object.Destroy is deferred until the end of the current frame, and OnDestroy then runs
        /// and checks the handle.
        /// </summary>
        private void Destroy()
        {
            UnityEngine.Object.Destroy(this);
            if (destroyParent)
            {
                UnityEngine.Object.Destroy(this.gameObject);
            }
        }

        /// <summary>
        /// Handle for routines with no result. IsAbortRequired only records the request, so the
        /// routine must poll it and stop itself.
        /// </summary>
        private class CoroutineAsyncOperationHandle :
            AsyncOperationBase,
            CoroutineWorker.ICoroutineAsyncOperationHandle,
            IAsyncOperation,
            IAsyncOperationHandle,
            IDisposable
        {
            private bool _isAbortRequired;

            private readonly CoroutineWorker _worker;
            private readonly AsyncOperationRoutine _routine;

            private Coroutine _coroutine;

            public CoroutineAsyncOperationHandle(CoroutineWorker worker, AsyncOperationRoutine routine, object asyncState) :
                base(asyncState)
            {
                if (worker == null)
                    throw new ArgumentNullException("worker");

                if (routine == null)
                    throw new ArgumentNullException("routine");

                _worker = worker;
                _routine = routine;
            }

            public bool IsAbortRequired
            {
                get
                {
                    return _isAbortRequired;
                }
            }

            public void Start()
            {
                // Guards against starting the routine twice; _coroutine is used for nothing else.
                if (_coroutine != null)
                    throw new InvalidOperationException();

                // The routine delegate builds the enumerator around this handle, so the coroutine
                // reports back through it.
                var routine = _routine((IAsyncOperationHandle)this);
                _coroutine = _worker.StartCoroutine(routine);
            }

            /// <summary>
            /// These explicit interface members forward the routine's calls to the base class's
            /// completion, error and progress members.
            /// </summary>
            void IAsyncOperationHandle.Complete()
            {
                this.Complete();
            }

            void IAsyncOperationHandle.Error(Exception errorException)
            {
                this.Error(errorException);
            }

            void IAsyncOperationHandle.Progress(float progress)
            {
                this.NotifyProgress(progress);
            }

            /// <summary>
            /// Sets a flag only, so the coroutine keeps running until it checks IsAbortRequired.
            /// </summary>
            public override void Abort()
            {
                _isAbortRequired = true;
            }

            /// <summary>
            /// Disposing the operation also destroys its worker and, with destroyParent set, the
            /// worker's GameObject.
            /// </summary>
            protected override void DisposeManagedResources()
            {
                base.DisposeManagedResources();
                _worker.Destroy();
            }
        }

        /// <summary>
        /// Untyped-result variant, in which Complete(object) carries the result.
        /// </summary>
        private class CoroutineResultAsyncOperationHandle :
            ResultAsyncOperationBase,
            CoroutineWorker.ICoroutineAsyncOperationHandle,
            IResultAsyncOperation,
            IResultAsyncOperationHandle,
            IAsyncOperationHandle,
            IDisposable
        {
            private bool _isAbortRequired;

            private readonly CoroutineWorker _worker;
            private readonly ResultAsyncOperationRoutine _routine;

            private Coroutine _coroutine;

            public CoroutineResultAsyncOperationHandle(CoroutineWorker worker, ResultAsyncOperationRoutine routine, object asyncState) :
                base(asyncState)
            {
                if (worker == null)
                    throw new ArgumentNullException("worker");

                if (routine == null)
                    throw new ArgumentNullException("routine");

                _worker = worker;
                _routine = routine;
            }

            public bool IsAbortRequired
            {
                get
                {
                    return _isAbortRequired;
                }
            }

            public void Start()
            {
                if (_coroutine != null)
                    throw new InvalidOperationException();

                var routine = _routine((IResultAsyncOperationHandle)this);
                _coroutine = _worker.StartCoroutine(routine);
            }

            void IResultAsyncOperationHandle.Complete(object result)
            {
                this.Complete(result);
            }

            void IAsyncOperationHandle.Complete()
            {
                this.Complete();
            }

            void IAsyncOperationHandle.Error(Exception errorException)
            {
                this.Error(errorException);
            }

            void IAsyncOperationHandle.Progress(float progress)
            {
                this.NotifyProgress(progress);
            }

            public override void Abort()
            {
                _isAbortRequired = true;
            }

            protected override void DisposeManagedResources()
            {
                base.DisposeManagedResources();
                _worker.Destroy();
            }
        }

        /// <summary>
        /// Typed-result variant that implements both the typed and the object Complete, so a
        /// routine can finish through either handle interface.
        /// </summary>
        private class CoroutineResultAsyncOperationHandle<T> :
            ResultAsyncOperationBase<T>,
            CoroutineWorker.ICoroutineAsyncOperationHandle,
            IResultAsyncOperation<T>,
            IResultAsyncOperationHandle<T>,
            IAsyncOperationHandle,
            IDisposable,
            IResultAsyncOperationHandle
        {
            private bool _isAbortRequired;

            private readonly CoroutineWorker _worker;
            private readonly ResultAsyncOperationRoutine<T> _routine;

            private Coroutine _coroutine;

            public CoroutineResultAsyncOperationHandle(CoroutineWorker worker, ResultAsyncOperationRoutine<T> routine, object asyncState) :
                base(asyncState)
            {
                if (worker == null)
                    throw new ArgumentNullException("worker");

                if (routine == null)
                    throw new ArgumentNullException("routine");

                _worker = worker;
                _routine = routine;
            }

            public bool IsAbortRequired
            {
                get
                {
                    return _isAbortRequired;
                }
            }

            public void Start()
            {
                if (_coroutine != null)
                    throw new InvalidOperationException();

                var routine = _routine((IResultAsyncOperationHandle<T>)this);
                _coroutine = _worker.StartCoroutine(routine);
            }

            void IResultAsyncOperationHandle<T>.Complete(T result)
            {
                this.Complete(result);
            }

            /// <summary>
            /// Untyped completion passes the object to the base class's Complete overload.
            /// </summary>
            void IResultAsyncOperationHandle.Complete(object result)
            {
                base.Complete(result);
            }

            void IAsyncOperationHandle.Complete()
            {
                this.Complete();
            }

            void IAsyncOperationHandle.Error(Exception errorException)
            {
                this.Error(errorException);
            }

            void IAsyncOperationHandle.Progress(float progress)
            {
                this.NotifyProgress(progress);
            }

            public override void Abort()
            {
                _isAbortRequired = true;
            }

            protected override void DisposeManagedResources()
            {
                base.DisposeManagedResources();
                _worker.Destroy();
            }
        }

        /// <summary>
        /// Start is kept separate from construction so StartExecute can subscribe to events before
        /// the routine begins.
        /// </summary>
        private interface ICoroutineAsyncOperationHandle :
            IAsyncOperationHandle,
            IAsyncOperation,
            IDisposable
        {
            void Start();
        }
    }
}
