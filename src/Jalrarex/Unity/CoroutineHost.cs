/*
 * Scene-wide singleton component that runs coroutine-based asynchronous routines. Each
 * ExecuteAsync overload creates a new CoroutineWorker on the host's own game object and returns
 * that worker's operation. Each call, and so each concurrent routine, gets a worker of its own.
 */
using Jalrarex.Async;
using System;

namespace Jalrarex.Unity
{
    public class CoroutineHost : MonoBehaviourSingleton<CoroutineHost>, ICoroutineHost
    {
        public CoroutineHost() { }

        /// <summary>
        /// Returns the singleton base's Instance; WWWObjectLoader treats a null value as no host
        /// being available.
        /// </summary>
        public static ICoroutineHost Current
        {
            get
            {
                return MonoBehaviourSingleton<CoroutineHost>.Instance;
            }
        }

        public IAsyncOperation ExecuteAsync(AsyncOperationRoutine routine, object asyncState)
        {
            if (routine == null)
            {
                throw new ArgumentNullException("routine");
            }

            // A new worker is created for every call rather than reusing one.
            var worker = CoroutineWorker.Create(this.gameObject, false);
            return worker.ExecuteAsync(routine, asyncState);
        }

        public IResultAsyncOperation ExecuteAsync(ResultAsyncOperationRoutine routine, object asyncState)
        {
            if (routine == null)
            {
                throw new ArgumentNullException("routine");
            }

            var worker = CoroutineWorker.Create(this.gameObject, false);
            return worker.ExecuteAsync(routine, asyncState);
        }

        public IResultAsyncOperation<T> ExecuteAsync<T>(ResultAsyncOperationRoutine<T> routine, object asyncState)
        {
            if (routine == null)
            {
                throw new ArgumentNullException("routine");
            }

            var worker = CoroutineWorker.Create(this.gameObject, false);
            return worker.ExecuteAsync(routine, asyncState);
        }
    }
}
