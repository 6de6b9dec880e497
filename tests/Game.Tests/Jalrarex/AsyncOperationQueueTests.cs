/*
 * Checks an AsyncOperationQueue built with 1. While one operation is still running, the next
 * waits. A waiting operation that is aborted ends with AbortedException, its work never runs, and
 * it gives up its place. Aborting an operation that has already finished leaves its outcome as it
 * was.
 */
using System;
using System.Collections;
using Jalrarex.Async;
using Jalrarex.Unity;
using UnityEngine;
using Xunit;
using AsyncOperation = Jalrarex.Async.AsyncOperation;

namespace Game.Tests.Jalrarex
{
    public class AsyncOperationQueueTests
    {
        /// <summary>
        /// Yields once per frame until the condition holds, then completes the handle.
        /// </summary>
        static IEnumerator WaitFor(Func<bool> condition, IAsyncOperationHandle handle)
        {
            while (!condition()) yield return null;
            handle.Complete();
        }

        /// <summary>
        /// Lets each lambda be passed to Add as a Func&lt;IAsyncOperation&gt;.
        /// </summary>
        static Func<IAsyncOperation> Work(Func<IAsyncOperation> work) => work;

        [Fact]
        public void QueueRunsOneAtATimeAndAnAbortedWaitingOperationNeverRunsNorKeepsItsPlaceWhileAFinishedOneKeepsItsOutcome()
        {
            EngineHost.Reset();
            // Gives the first operation's routine a CoroutineHost to run on.
            new GameObject("CoroutineHost").AddComponent<CoroutineHost>();
            IAsyncOperationQueue queue = new AsyncOperationQueue(1);
            var release = false;
            bool bStarted = false, cStarted = false;

            var a = queue.Add(Work(() => CoroutineHost.Current.ExecuteAsync(new AsyncOperationRoutine(handle => WaitFor(() => release, handle)), null)));
            var b = queue.Add(Work(() => { bStarted = true; return AsyncOperation.FromResult(); }));
            // Three frames pass with release still false, so a stays running and b must not have
            // started.
            EngineHost.RunFrames(3);
            Assert.False(a.IsCompleted);
            Assert.False(bStarted);

            b.Abort();
            Assert.IsType<AbortedException>(b.ErrorException);
            release = true;
            Assert.True(EngineHost.RunUntil(() => a.IsCompleted, 10));
            Assert.Null(a.ErrorException);

            var c = queue.Add(Work(() => { cStarted = true; return AsyncOperation.FromResult(); }));
            Assert.False(bStarted);
            // c starts inside Add, so the aborted b no longer holds a place ahead of it.
            Assert.True(cStarted);
            Assert.True(c.IsCompleted);
            c.Abort();
            Assert.Null(c.ErrorException);
        }
    }
}
