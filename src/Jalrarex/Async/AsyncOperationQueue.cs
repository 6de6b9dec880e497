/*
 * Runs queued operation factories with at most count of them active at once, in the order they
 * were added. Each Add wraps the factory in a queued operation returned to the caller at once;
 * TryInvokeNext moves wrappers from _queue to _active while slots are free and calls their
 * factories, and each wrapper mirrors its inner operation's progress and outcome. When a wrapper
 * completes its slot is released and the next queued wrapper starts. An abort before the factory
 * runs fails the wrapper, and TryInvokeNext then discards it.
 */
using System;
using System.Collections.Generic;

namespace Jalrarex.Async
{
	public class AsyncOperationQueue : IAsyncOperationQueue
	{
		public AsyncOperationQueue(int count = 3)
		{
			// With no slot nothing could ever start, so zero or less is refused.
			if (count <= 0) throw new ArgumentOutOfRangeException("count", "count must be more than zero");
			_count = count;
		}

		private void AsyncOperation_Completed(object sender, EventArgs e)
		{
			var asyncOperation = (IAsyncOperation)sender;
			asyncOperation.Completed -= AsyncOperation_Completed;

			var removed = false;
			lock (_syncObj)
			{
				removed = _active.Remove(asyncOperation);
			}

			// Only a wrapper that held a slot frees one; one aborted while still queued was never
			// in _active, so its completion starts nothing. With count 3, three active and two
			// queued, one finishing leaves two active and the next queued wrapper starts.
			if (removed)
			{
				TryInvokeNext();
			}
		}

		private void AddToQueue(IQueuedAsyncOperation asyncOperation)
		{
			lock (_syncObj)
			{
				_queue.Enqueue(asyncOperation);
			}
		}

		private void TryInvokeNext()
		{
			var needInvoke = new List<IQueuedAsyncOperation>();
			lock (_syncObj)
			{
				// Fills free slots in queue order; the loop goes on past discarded wrappers, so a
				// skip does not cost a slot.
				while (_active.Count < _count && _queue.Count > 0)
				{
					var asyncOperation = _queue.Dequeue();
					if (asyncOperation.IsCompleted) continue;
					_active.Add(asyncOperation);
					needInvoke.Add(asyncOperation);
				}
			}

			// Factories are called after the lock is released, so user code, and any completion it
			// triggers synchronously, runs without holding _syncObj.
			needInvoke.ForEach(asyncOperation => asyncOperation.Invoke());
		}

		public IAsyncOperation Add(Func<IAsyncOperation> func, object asyncState)
		{
			if (func == null) throw new ArgumentNullException("func");

			var queuedAsyncOperation = new QueuedAsyncOperation(func, asyncState);

			// Enqueued before Completed is attached; an abort while the operation is still queued
			// completes it, and it is skipped when dequeued, so it never starts nor takes a slot.
			AddToQueue(queuedAsyncOperation);

			// Attached before TryInvokeNext so a wrapper that finishes during its own Invoke still
			// releases its slot.
			queuedAsyncOperation.Completed += AsyncOperation_Completed;

			TryInvokeNext();

			return queuedAsyncOperation;
		}

		public IResultAsyncOperation Add(Func<IResultAsyncOperation> func, object asyncState)
		{
			if (func == null) throw new ArgumentNullException("func");

			var queuedAsyncOperation = new QueuedResultAsyncOperation(func, asyncState);

			AddToQueue(queuedAsyncOperation);

			queuedAsyncOperation.Completed += AsyncOperation_Completed;

			TryInvokeNext();

			return queuedAsyncOperation;
		}

		public IResultAsyncOperation<T> Add<T>(Func<IResultAsyncOperation<T>> func, object asyncState)
		{
			if (func == null) throw new ArgumentNullException("func");

			var queuedAsyncOperation = new QueuedResultAsyncOperation<T>(func, asyncState);

			AddToQueue(queuedAsyncOperation);

			queuedAsyncOperation.Completed += AsyncOperation_Completed;

			TryInvokeNext();

			return queuedAsyncOperation;
		}

		private interface IQueuedAsyncOperation : IAsyncOperation, IDisposable
		{
			/// <summary>
			/// Calls the factory once a slot is granted and returns the inner operation it
			/// produced.
			/// </summary>
			IAsyncOperation Invoke();
		}

		private class QueuedAsyncOperation : AsyncOperationBase, IQueuedAsyncOperation
		{
			private readonly Func<IAsyncOperation> _func;
			private IAsyncOperation _asyncOperation;

			public QueuedAsyncOperation(Func<IAsyncOperation> func, object asyncState) : base(asyncState)
			{
				if (func == null) throw new ArgumentNullException("func");
				_func = func;
			}

			public IAsyncOperation Invoke()
			{
				try
				{
					_asyncOperation = _func();
				}
				catch (Exception exc)
				{
					// A throwing factory becomes an already failed operation, so the wrapper still
					// completes and its slot is released.
					_asyncOperation = AsyncOperation.FromError(exc);
				}

				_asyncOperation.ProgressChanged += AsyncOperation_ProgressChanged;
				// If the inner operation is built on AsyncOperationBase and has already finished,
				// this subscription runs the completion handler at once, inside Invoke.
				_asyncOperation.Completed += AsyncOperation_Completed;

				return _asyncOperation;
			}

			private void AsyncOperation_ProgressChanged(object sender, ProgressEventArgs e)
			{
				NotifyProgress(e.Progress);
			}

			private void AsyncOperation_Completed(object sender, EventArgs e)
			{
				var asyncOperation = (IAsyncOperation)sender;
				asyncOperation.Completed -= AsyncOperation_Completed;
				asyncOperation.ProgressChanged -= AsyncOperation_ProgressChanged;

				// Only the current inner operation's outcome is copied to the wrapper.
				if (ReferenceEquals(asyncOperation, _asyncOperation))
				{
					// Clearing the reference makes a later Abort take the branch that checks
					// IsCompleted, which leaves the finished wrapper as it is.
					_asyncOperation = null;

					var errorException = asyncOperation.ErrorException;
					if (errorException != null)
					{
						Error(errorException);
					}
					else
					{
						Complete();
					}
				}

				// The inner operation is disposed once its outcome has been read; the wrapper is
				// what callers keep.
				asyncOperation.Dispose();
			}

			public override void Abort()
			{
				if (_asyncOperation != null)
				{
					_asyncOperation.Abort();
				}
				else if (!IsCompleted)
				{
					// With no inner operation running, an abort fails this queued operation
					// directly so waiters are released; a finished one keeps its outcome.
					Error(new AbortedException());
				}
			}
		}

		/// <summary>
		/// Same as QueuedAsyncOperation, but the wrapper completes with the inner operation's
		/// result.
		/// </summary>
		private class QueuedResultAsyncOperation : ResultAsyncOperationBase, IQueuedAsyncOperation
		{
			private readonly Func<IResultAsyncOperation> _func;
			private IResultAsyncOperation _asyncOperation;

			public QueuedResultAsyncOperation(Func<IResultAsyncOperation> func, object asyncState) : base(asyncState)
			{
				if (func == null) throw new ArgumentNullException("func");
				_func = func;
			}

			public IAsyncOperation Invoke()
			{
				try
				{
					_asyncOperation = _func();
				}
				catch (Exception exc)
				{
					_asyncOperation = AsyncOperation.FromErrorResult(exc);
				}

				_asyncOperation.ProgressChanged += AsyncOperation_ProgressChanged;
				_asyncOperation.Completed += AsyncOperation_Completed;

				return _asyncOperation;
			}

			private void AsyncOperation_ProgressChanged(object sender, ProgressEventArgs e)
			{
				NotifyProgress(e.Progress);
			}

			private void AsyncOperation_Completed(object sender, EventArgs e)
			{
				var asyncOperation = (IResultAsyncOperation)sender;
				asyncOperation.Completed -= AsyncOperation_Completed;
				asyncOperation.ProgressChanged -= AsyncOperation_ProgressChanged;

				if (ReferenceEquals(asyncOperation, _asyncOperation))
				{
					_asyncOperation = null;

					var errorException = asyncOperation.ErrorException;
					if (errorException != null)
					{
						Error(errorException);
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
				if (_asyncOperation != null)
				{
					_asyncOperation.Abort();
				}
				else if (!IsCompleted)
				{
					Error(new AbortedException());
				}
			}
		}

		/// <summary>
		/// Typed variant of the same wrapper.
		/// </summary>
		private class QueuedResultAsyncOperation<T> : ResultAsyncOperationBase<T>, IQueuedAsyncOperation
		{
			private readonly Func<IResultAsyncOperation<T>> _func;
			private IResultAsyncOperation<T> _asyncOperation;

			public QueuedResultAsyncOperation(Func<IResultAsyncOperation<T>> func, object asyncState) : base(asyncState)
			{
				if (func == null) throw new ArgumentNullException("func");
				_func = func;
			}

			public IAsyncOperation Invoke()
			{
				try
				{
					_asyncOperation = _func();
				}
				catch (Exception exc)
				{
					_asyncOperation = AsyncOperation.FromErrorResult<T>(exc);
				}

				_asyncOperation.ProgressChanged += AsyncOperation_ProgressChanged;
				_asyncOperation.Completed += AsyncOperation_Completed;

				return _asyncOperation;
			}

			private void AsyncOperation_ProgressChanged(object sender, ProgressEventArgs e)
			{
				NotifyProgress(e.Progress);
			}

			private void AsyncOperation_Completed(object sender, EventArgs e)
			{
				var asyncOperation = (IResultAsyncOperation<T>)sender;
				asyncOperation.Completed -= AsyncOperation_Completed;
				asyncOperation.ProgressChanged -= AsyncOperation_ProgressChanged;

				if (ReferenceEquals(asyncOperation, _asyncOperation))
				{
					_asyncOperation = null;

					var errorException = asyncOperation.ErrorException;
					if (errorException != null)
					{
						Error(errorException);
					}
					else
					{
						Complete(asyncOperation.Result);
					}
				}

				((IDisposable)asyncOperation).Dispose();
			}

			public override void Abort()
			{
				if (_asyncOperation != null)
				{
					_asyncOperation.Abort();
				}
				else if (!IsCompleted)
				{
					Error(new AbortedException());
				}
			}
		}

		/// <summary>
		/// Most wrappers allowed in _active at once; set by the constructor and at least 1.
		/// </summary>
		private readonly int _count;

		/// <summary>
		/// Guards _queue and _active; completions can arrive on other threads, e.g. from threaded
		/// operations run without a synchronization context.
		/// </summary>
		private readonly object _syncObj = new object();

		private readonly Queue<IQueuedAsyncOperation> _queue = new Queue<IQueuedAsyncOperation>();

		/// <summary>
		/// Wrappers given a slot that have not yet completed.
		/// </summary>
		private readonly ICollection<IAsyncOperation> _active = new List<IAsyncOperation>();
	}
}
