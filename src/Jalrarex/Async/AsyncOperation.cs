/*
 * Creates operations for the rest of the library: ones finished at birth with a value or an error,
 * a chain that feeds one operation's outcome into a factory for the next, work run on a
 * thread-pool thread, and Unity loads polled each frame on a coroutine host. Each kind derives
 * from the shared base and finishes by calling its Complete or Error, which fire the Completed
 * handlers. Threaded kinds pass themselves to the work as its handle, and every progress,
 * completion or error call from the work goes through an invoker that posts it to a given
 * synchronization context or, without one, runs it on the calling thread.
 */
using System;
using System.Collections;
using System.Threading;
using UnityEngine;
using Jalrarex.Unity;

namespace Jalrarex.Async
{
	public static class AsyncOperation
	{
		/// <summary>
		/// Smallest change in Unity progress that gets reported; at 0.5, a reading of 0.50005
		/// differs by 0.00005 and is not passed on.
		/// </summary>
		private const float ProgressNotifyThreshold = 0.0001f;

		/// <summary>
		/// Returns an operation already failed with the given error; a null error throws, since a
		/// null ErrorException is how the chain and queue code recognise success.
		/// </summary>
		public static IAsyncOperation FromError(Exception errorException, object asyncState = null)
		{
			return new _AsyncOperation(errorException, asyncState);
		}

		public static IResultAsyncOperation FromErrorResult(Exception errorException, object asyncState = null)
		{
			return new _ResultAsyncOperation(errorException, asyncState);
		}

		public static IResultAsyncOperation<T> FromErrorResult<T>(Exception errorException, object asyncState = null)
		{
			return new _ResultAsyncOperation<T>(errorException, asyncState);
		}

		/// <summary>
		/// Returns an operation already completed without error, so Completed handlers added later
		/// run at once.
		/// </summary>
		public static IAsyncOperation FromResult(object asyncState = null)
		{
			return new _AsyncOperation(asyncState);
		}

		public static IResultAsyncOperation FromResult(object result, object asyncState = null)
		{
			return new _ResultAsyncOperation(result, asyncState);
		}

		public static IResultAsyncOperation<T> FromResult<T>(T result, object asyncState = null)
		{
			return new _ResultAsyncOperation<T>(result, asyncState);
		}

		/// <summary>
		/// Chains next after asyncOperation: the returned operation finishes with next's result, or
		/// with the first error from either step, and its progress runs 0 to 0.5 over the first
		/// step and 0.5 to 1 over the second.
		/// </summary>
		public static IResultAsyncOperation<TOut> Then<TIn, TOut>(
			this IResultAsyncOperation<TIn> asyncOperation, Func<IResultAsyncOperation<TIn>, IResultAsyncOperation<TOut>> next, object asyncState)
		{
			if (asyncOperation == null) throw new ArgumentNullException("asyncOperation");
			if (next == null) throw new ArgumentNullException("next");

			return new ThenAsyncOperation<TIn, TOut>(asyncOperation, next, asyncState);
		}

		/// <summary>
		/// Adds complete to Completed and returns the same operation for chaining; for operations
		/// built on AsyncOperationBase that already finished, the handler runs immediately.
		/// </summary>
		public static TAsyncOperation OnComplete<TAsyncOperation>(this TAsyncOperation asyncOperation, EventHandler complete) where TAsyncOperation : IAsyncOperation
		{
			if (asyncOperation == null) throw new ArgumentNullException("asyncOperation");
			asyncOperation.Completed += complete;
			return asyncOperation;
		}

		/// <summary>
		/// Queues work on the thread pool right away; with a null synchronizationContext its
		/// progress and completion calls run on the pool thread.
		/// </summary>
		public static IAsyncOperation ExecuteThreaded(AsyncOperationWork work, object asyncState, SynchronizationContext synchronizationContext)
		{
			if (work == null) throw new ArgumentNullException("work");
			return new ThreadedAsyncOperation(work, asyncState, synchronizationContext);
		}

		public static IResultAsyncOperation ExecuteThreaded(ResultAsyncOperationWork work, object asyncState, SynchronizationContext synchronizationContext)
		{
			if (work == null) throw new ArgumentNullException("work");
			return new ThreadedResultAsyncOperation(work, asyncState, synchronizationContext);
		}

		public static IResultAsyncOperation<T> ExecuteThreaded<T>(ResultAsyncOperationWork<T> work, object asyncState, SynchronizationContext synchronizationContext)
		{
			if (work == null) throw new ArgumentNullException("work");
			return new ThreadedResultAsyncOperation<T>(work, asyncState, synchronizationContext);
		}

		private class _AsyncOperation : AsyncOperationBase
		{
			public _AsyncOperation(Exception errorException, object asyncState)
				: base(asyncState)
			{
				if (errorException == null) throw new ArgumentNullException("errorException");
				Error(errorException);
			}

			public _AsyncOperation(object asyncState)
				: base(asyncState)
			{
				Complete();
			}

			/// <summary>
			/// Created already finished, so there is nothing to abort.
			/// </summary>
			public override void Abort()
			{
			}
		}

		private class _ResultAsyncOperation : ResultAsyncOperationBase
		{
			public _ResultAsyncOperation(Exception errorException, object asyncState)
				: base(asyncState)
			{
				if (errorException == null) throw new ArgumentNullException("errorException");
				Error(errorException);
			}

			public _ResultAsyncOperation(object result, object asyncState)
				: base(asyncState)
			{
				Complete(result);
			}

			public override void Abort()
			{
			}
		}

		private class _ResultAsyncOperation<T> : ResultAsyncOperationBase<T>
		{
			public _ResultAsyncOperation(Exception errorException, object asyncState)
				: base(asyncState)
			{
				if (errorException == null) throw new ArgumentNullException("errorException");
				Error(errorException);
			}

			public _ResultAsyncOperation(T result, object asyncState)
				: base(asyncState)
			{
				Complete(result);
			}

			public override void Abort()
			{
			}
		}

		private class ThenAsyncOperation<TIn, TOut> : ResultAsyncOperationBase<TOut>
		{
			private readonly IResultAsyncOperation<TIn> _asyncOperation;
			/// <summary>
			/// Factory called with the first step once it has finished without error; the operation
			/// it returns is the second step, kept in _nextAsyncOperation.
			/// </summary>
			private readonly Func<IResultAsyncOperation<TIn>, IResultAsyncOperation<TOut>> _next;

			// ReSharper disable once InconsistentNaming
			private IResultAsyncOperation<TOut> _nextAsyncOperation;

			public ThenAsyncOperation(IResultAsyncOperation<TIn> asyncOperation, Func<IResultAsyncOperation<TIn>, IResultAsyncOperation<TOut>> next, object asyncState)
				: base(asyncState)
			{
				_asyncOperation = asyncOperation;
				_next = next;

				// For a first step built on AsyncOperationBase that has already finished, the
				// progress handler is skipped and the completion handler runs at once, so the
				// chain can advance to the second step before the constructor returns.
				_asyncOperation.ProgressChanged += AsyncOperation_ProgressChanged;
				_asyncOperation.Completed += AsyncOperation_Completed;
			}

			private void AsyncOperation_ProgressChanged(object sender, ProgressEventArgs e)
			{
				// The first step fills the lower half: a reported 0.4 becomes 0.2.
				NotifyProgress(e.Progress * 0.5f);
			}

			private void AsyncOperation_Completed(object sender, EventArgs e)
			{
				// Detaches from the first step before reading its outcome, so it no longer holds
				// these handlers.
				_asyncOperation.Completed -= AsyncOperation_Completed;
				_asyncOperation.ProgressChanged -= AsyncOperation_ProgressChanged;

				var errorException = _asyncOperation.ErrorException;
				if (errorException != null)
				{
					Error(errorException);
					return;
				}

				// An exception thrown by the factory fails the chain instead of propagating out of
				// this handler.
				try
				{
					_nextAsyncOperation = _next(_asyncOperation);
				}
				catch (Exception exc)
				{
					Error(exc);
					return;
				}

				// As in the constructor, a second step that has already finished can complete the
				// chain during this subscription.
				_nextAsyncOperation.ProgressChanged += NextAsyncOperation_ProgressChanged;
				_nextAsyncOperation.Completed += NextAsyncOperation_Completed;
			}

			private void NextAsyncOperation_ProgressChanged(object sender, ProgressEventArgs e)
			{
				// The second step fills the upper half: a reported 0.4 becomes 0.5 + 0.2 = 0.7.
				NotifyProgress(0.5f + e.Progress * 0.5f);
			}

			private void NextAsyncOperation_Completed(object sender, EventArgs e)
			{
				_nextAsyncOperation.Completed -= NextAsyncOperation_Completed;
				_nextAsyncOperation.ProgressChanged -= NextAsyncOperation_ProgressChanged;

				var errorException = _nextAsyncOperation.ErrorException;
				if (errorException != null)
				{
					Error(errorException);
					return;
				}

				// On success the second step's result becomes this operation's result.
				Complete(_nextAsyncOperation.Result);
			}

			public override void Abort()
			{
				// Aborts whichever step is current: the second once the factory has produced it,
				// otherwise the first.
				if (_nextAsyncOperation != null)
				{
					_nextAsyncOperation.Abort();
				}
				else
				{
					_asyncOperation.Abort();
				}
			}
		}

		/// <summary>
		/// Routes a callback either straight to the calling thread or, when a synchronization
		/// context was given, to that context via Post.
		/// </summary>
		private class ThreadedInvoker
		{
			private readonly SynchronizationContext _synchronizationContext;

			public ThreadedInvoker(SynchronizationContext synchronizationContext = null)
			{
				_synchronizationContext = synchronizationContext;
			}

			public void Invoke(SendOrPostCallback callback, object state)
			{
				var ctx = _synchronizationContext;
				if (ctx != null)
				{
					// Packs context, callback and state into one array so the replacement callback
					// below can unpack them and post the original to the context.
					state = new object[] { ctx, callback, state };
					callback = s =>
					{
						var temp = (object[])s;
						var c = (SynchronizationContext)temp[0];
						var cb = (SendOrPostCallback)temp[1];
						c.Post(cb, temp[2]);
					};
				}

				// Without a context this runs the callback synchronously on the current thread;
				// with one it only posts, so the call may return before the callback runs.
				callback(state);
			}
		}

		/// <summary>
		/// Lets ThreadWork start the work through the handle type it already holds.
		/// </summary>
		private interface IThreadedAsyncOperationHandle : IAsyncOperationHandle
		{
			void Execute();
		}

		/// <summary>
		/// Runs AsyncOperationWork on a thread-pool thread, passing itself as the handle; the work
		/// reports progress and outcome through the explicit handle methods, which all go through
		/// the invoker.
		/// </summary>
		private class ThreadedAsyncOperation : AsyncOperationBase, IThreadedAsyncOperationHandle
		{
			private readonly ThreadedInvoker _invoker;
			private readonly AsyncOperationWork _work;

			/// <summary>
			/// Lock object guarding _isAbortRequired, which Abort sets from the caller's thread
			/// while the work runs on a pool thread.
			/// </summary>
			private readonly object _syncContext = new object();

			// ReSharper disable once NotAccessedField.Local
			private bool _isAbortRequired;

			public ThreadedAsyncOperation(AsyncOperationWork work, object asyncState, SynchronizationContext synchronizationContext)
				: base(asyncState)
			{
				if (work == null) throw new ArgumentNullException("work");
				_work = work;
				_invoker = new ThreadedInvoker(synchronizationContext);
				// Queued only after _work and _invoker are set, since the pool thread may start at
				// once.
				ThreadPool.QueueUserWorkItem(ThreadWork, this);
			}

			/// <summary>
			/// Abort sets this flag and does nothing else; the work itself has to read it to stop
			/// early.
			/// </summary>
			public bool IsAbortRequired
			{
				get
				{
					lock (_syncContext)
					{
						return _isAbortRequired;
					}
				}
				private set
				{
					lock (_syncContext)
					{
						_isAbortRequired = value;
					}
				}
			}

			public void Execute()
			{
				_work(this);
			}

			/// <summary>
			/// Pool-thread entry: an exception escaping the work is reported as the operation's
			/// error rather than left unhandled on the pool thread.
			/// </summary>
			private void ThreadWork(object @params)
			{
				var asyncOperation = (IThreadedAsyncOperationHandle)@params;
				try
				{
					asyncOperation.Execute();
				}
				catch (Exception exc)
				{
					asyncOperation.Error(exc);
				}
			}

			void IAsyncOperationHandle.Complete()
			{
				_invoker.Invoke(delegate { Complete(); }, null);
			}

			void IAsyncOperationHandle.Error(Exception errorException)
			{
				_invoker.Invoke(delegate { Error((Exception)errorException); }, errorException);
			}

			void IAsyncOperationHandle.Progress(float progress)
			{
				_invoker.Invoke(delegate { NotifyProgress((float)progress); }, progress);
			}

			public override void Abort()
			{
				IsAbortRequired = true;
			}
		}

		/// <summary>
		/// Same as ThreadedAsyncOperation, but the work can also finish with an object result.
		/// </summary>
		private class ThreadedResultAsyncOperation : ResultAsyncOperationBase, IResultAsyncOperationHandle, IThreadedAsyncOperationHandle
		{
			private readonly ThreadedInvoker _invoker;
			private readonly ResultAsyncOperationWork _work;

			private readonly object _syncContext = new object();

			// ReSharper disable once NotAccessedField.Local
			private bool _isAbortRequired;

			public ThreadedResultAsyncOperation(ResultAsyncOperationWork work, object asyncState, SynchronizationContext synchronizationContext)
				: base(asyncState)
			{
				if (work == null) throw new ArgumentNullException("work");
				_work = work;
				_invoker = new ThreadedInvoker(synchronizationContext);
				ThreadPool.QueueUserWorkItem(ThreadWork, this);
			}

			public bool IsAbortRequired
			{
				get
				{
					lock (_syncContext)
					{
						return _isAbortRequired;
					}
				}
				private set
				{
					lock (_syncContext)
					{
						_isAbortRequired = value;
					}
				}
			}

			public void Execute()
			{
				_work(this);
			}

			private void ThreadWork(object @params)
			{
				var asyncOperation = (IThreadedAsyncOperationHandle)@params;
				try
				{
					asyncOperation.Execute();
				}
				catch (Exception exc)
				{
					asyncOperation.Error(exc);
				}
			}

			void IAsyncOperationHandle.Complete()
			{
				_invoker.Invoke(delegate { Complete(); }, null);
			}

			void IResultAsyncOperationHandle.Complete(object result)
			{
				_invoker.Invoke(delegate { Complete(result); }, result);
			}

			void IAsyncOperationHandle.Error(Exception errorException)
			{
				_invoker.Invoke(delegate { Error((Exception)errorException); }, errorException);
			}

			void IAsyncOperationHandle.Progress(float progress)
			{
				_invoker.Invoke(delegate { NotifyProgress((float)progress); }, progress);
			}

			public override void Abort()
			{
				IsAbortRequired = true;
			}
		}

		/// <summary>
		/// Typed variant; it implements both result handles, so the work may complete with a T or
		/// an object, both stored by the base as the object result.
		/// </summary>
		private class ThreadedResultAsyncOperation<T> : ResultAsyncOperationBase<T>, IResultAsyncOperationHandle<T>, IThreadedAsyncOperationHandle, IResultAsyncOperationHandle
		{
			private readonly ThreadedInvoker _invoker;
			private readonly ResultAsyncOperationWork<T> _work;

			private readonly object _syncContext = new object();

			// ReSharper disable once NotAccessedField.Local
			private bool _isAbortRequired;

			public ThreadedResultAsyncOperation(ResultAsyncOperationWork<T> work, object asyncState, SynchronizationContext synchronizationContext)
				: base(asyncState)
			{
				if (work == null) throw new ArgumentNullException("work");
				_work = work;
				_invoker = new ThreadedInvoker(synchronizationContext);
				ThreadPool.QueueUserWorkItem(ThreadWork, this);
			}

			public bool IsAbortRequired
			{
				get
				{
					lock (_syncContext)
					{
						return _isAbortRequired;
					}
				}
				private set
				{
					lock (_syncContext)
					{
						_isAbortRequired = value;
					}
				}
			}

			public void Execute()
			{
				_work(this);
			}

			private void ThreadWork(object @params)
			{
				var asyncOperation = (IThreadedAsyncOperationHandle)@params;
				try
				{
					asyncOperation.Execute();
				}
				catch (Exception exc)
				{
					asyncOperation.Error(exc);
				}
			}

			void IAsyncOperationHandle.Complete()
			{
				_invoker.Invoke(delegate { Complete(); }, null);
			}

			void IResultAsyncOperationHandle.Complete(object result)
			{
				_invoker.Invoke(delegate { Complete(result); }, result);
			}

			void IResultAsyncOperationHandle<T>.Complete(T result)
			{
				_invoker.Invoke(delegate { Complete((T)result); }, result);
			}

			void IAsyncOperationHandle.Error(Exception errorException)
			{
				_invoker.Invoke(delegate { Error((Exception)errorException); }, errorException);
			}

			void IAsyncOperationHandle.Progress(float progress)
			{
				_invoker.Invoke(delegate { NotifyProgress((float)progress); }, progress);
			}

			public override void Abort()
			{
				IsAbortRequired = true;
			}
		}

		/// <summary>
		/// Coroutine that skips the first frame, then polls a Unity operation once per frame,
		/// forwards progress when it moves by more than ProgressNotifyThreshold, and completes once
		/// isDone; Complete then sets progress to 1.
		/// </summary>
		private static IEnumerator WaitUnityAsyncOperation(UnityEngine.AsyncOperation asyncOperation, IAsyncOperationHandle handle)
		{
			yield return null;

			// ReSharper disable once RedundantAssignment
			var progress = 0.0f;
			while (!asyncOperation.isDone)
			{
				var actualProgress = asyncOperation.progress;
				if (Mathf.Abs(actualProgress - progress) > ProgressNotifyThreshold)
				{
					progress = actualProgress;
					handle.Progress(progress);
				}

				yield return null;
			}

			handle.Complete();
		}

		/// <summary>
		/// Same polling for a resource load, but finishes with the loaded asset as the result, or
		/// fails with InvalidOperationException when the asset is null.
		/// </summary>
		private static IEnumerator WaitResourceRequest(ResourceRequest request, IResultAsyncOperationHandle handle)
		{
			yield return null;

			// ReSharper disable once RedundantAssignment
			var progress = 0.0f;
			while (!request.isDone)
			{
				var actualProgress = request.progress;
				if (Mathf.Abs(actualProgress - progress) > ProgressNotifyThreshold)
				{
					progress = actualProgress;
					handle.Progress(progress);
				}
				
				yield return null;
			}

			var asset = request.asset;
			if (asset == null)
			{
				handle.Error(new InvalidOperationException("Asset not found"));
				yield break;
			}

			handle.Complete(asset);
		}

		/// <summary>
		/// Wraps a Unity operation by running the polling coroutine on CoroutineHost.Current; with
		/// no current host it throws InvalidOperationException.
		/// </summary>
		public static IAsyncOperation AsAsyncOperation(this UnityEngine.AsyncOperation asyncOperation, object asyncState = null)
		{
			if (asyncOperation == null) throw new ArgumentNullException("asyncOperation");
			var currentCoroutineHost = CoroutineHost.Current;
			if (currentCoroutineHost == null) throw new InvalidOperationException();
			return currentCoroutineHost.ExecuteAsync(new AsyncOperationRoutine(handle => WaitUnityAsyncOperation(asyncOperation, handle)), asyncState);
		}

		/// <summary>
		/// Same for a resource request; the result is the loaded asset.
		/// </summary>
		public static IResultAsyncOperation AsAsyncOperation(this ResourceRequest request, object asyncState = null)
		{
			if (request == null) throw new ArgumentNullException("request");
			var currentCoroutineHost = CoroutineHost.Current;
			if (currentCoroutineHost == null) throw new InvalidOperationException();
			return currentCoroutineHost.ExecuteAsync(new ResultAsyncOperationRoutine(handle => WaitResourceRequest(request, handle)), asyncState);
		}
	}
}
