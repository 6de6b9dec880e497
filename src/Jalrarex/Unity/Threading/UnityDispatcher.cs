/*
 * Singleton MonoBehaviour that queues callbacks from any thread and runs them on Unity's main
 * thread in Update or FixedUpdate, as chosen by _dispatchMode. On awake it installs a
 * DispatcherSynchronizationContext for the current thread, so anything posted to that context ends
 * up in Dispatch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace Jalrarex.Unity.Threading
{
    public class UnityDispatcher : MonoBehaviourSingleton<UnityDispatcher>, IDispatcher
    {
        /// <summary>
        /// Sets the maximum callbacks run per frame; zero or a negative value drains the queue.
        /// With 20 items queued and the default of 8, they run as 8, 8 and 4 over three frames.
        /// </summary>
        public int itemsPerUpdate = 8;

        [UnityEngine.SerializeField]
        private DispatchMode _dispatchMode;

        /// <summary>
        /// Guards the queue, which Dispatch fills from any thread.
        /// </summary>
        private readonly object _lock = new object();
        private readonly Queue<DispatchItem> _queue = new Queue<DispatchItem>();
        
        protected override void SingletonAwake() 
        {
            base.SingletonAwake();
            SynchronizationContext.SetSynchronizationContext
                (new DispatcherSynchronizationContext(this));
        }
        
        public void Dispatch(SendOrPostCallback d, object state)
        {
            lock (_lock)
            {
                _queue.Enqueue(new DispatchItem(d, state));
            }
        }

        /// <summary>
        /// Callbacks run while the lock is held, so other threads calling Dispatch wait for the
        /// batch. An exception from a callback leaves the remaining items for a later frame.
        /// </summary>
        private void ProcessQueue()
        {
            lock (_lock)
            {
                for(int i = 0;
                    (_queue.Count > 0) && 
                    ((itemsPerUpdate <= 0) || (i < itemsPerUpdate));
                    i++)
                {
                    DispatchItem item = _queue.Dequeue();
                    item.Invoke();
                }
            }
        }

        [SuppressMessage(
            "Info Code Smell", 
            "UnityRules0023:Some Unity messages are called by convention", 
            Justification = "Convention")]
        private void FixedUpdate()
        {
            if (_dispatchMode != DispatchMode.FixedUpdate)
                return;

            ProcessQueue();
        }

        [SuppressMessage(
            "Info Code Smell", 
            "UnityRules0023:Some Unity messages are called by convention", 
            Justification = "Convention")]
        private void Update()
        {
            if (_dispatchMode != DispatchMode.Update)
                return;

            ProcessQueue();
        }

        public enum DispatchMode
        {
            Update,
            FixedUpdate,
        }

        private class DispatchItem
        {
            private readonly SendOrPostCallback _callback;
            private readonly object _asyncState;

            public DispatchItem(SendOrPostCallback callback, object asyncState)
            {
                if (callback == null)
                    throw new ArgumentNullException("callback");

                _callback = callback;
                _asyncState = asyncState;
            }

            public void Invoke()
            {
                _callback(_asyncState);
            }
        }
    }
}
