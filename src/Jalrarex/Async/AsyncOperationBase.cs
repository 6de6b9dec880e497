/*
 * Holds the state shared by the operations here (async state, progress, error and completion flag)
 * and the two handler lists that subclasses fire through NotifyProgress, Complete and Error.
 */
using System;

namespace Jalrarex.Async
{
	public abstract class AsyncOperationBase : DisposableObject, IAsyncOperation
	{
		public AsyncOperationBase(object asyncState)
		{
			_asyncState = asyncState;
		}

		public object AsyncState
		{
			get
			{
				return _asyncState;
			}
		}

		public bool IsCompleted
		{
			get
			{
				return _isCompleted;
			}
		}

		public float Progress
		{
			get
			{
				return _progress;
			}
		}

		public Exception ErrorException
		{
			get
			{
				return _errorException;
			}
		}

		public abstract void Abort();

		public event ProgressEventHandler ProgressChanged
		{
			add
			{
				// After completion a newly added progress handler is silently dropped.
				if (_isCompleted) return;
				_progressChangedList.AddHandler(value);
			}
			remove
			{
				_progressChangedList.RemoveHandler(value);
			}
		}

		public event EventHandler Completed
		{
			add
			{
				// A handler added after completion runs at once instead of being stored, so late
				// subscribers still see the outcome.
				if (_isCompleted)
				{
					_completedList.InvokeHandler(value, this, EventArgs.Empty);
				}
				else
				{
					_completedList.AddHandler(value);
				}
			}
			remove
			{
				_completedList.RemoveHandler(value);
			}
		}

		protected void NotifyProgress(float progress)
		{
			// Stored before notifying so handlers that read Progress get the new value.
			_progress = progress;
			_progressChangedList.InvokeHandlers(this, new ProgressEventArgs(progress), false);
		}

		protected void Complete()
		{
			// Clearing the error marks success; a null ErrorException is how the chain and queue
			// code tell success from failure.
			_errorException = null;
			_progress = 1.0f;
			_isCompleted = true;
			_progressChangedList.ClearHandlers();
			_completedList.InvokeHandlers(this, EventArgs.Empty, true);
		}

		protected void Error(Exception errorException)
		{
			_errorException = errorException;
			// Failure also reports progress 1 and drops progress handlers, as success does.
			_progress = 1.0f;
			_isCompleted = true;
			_progressChangedList.ClearHandlers();
			_completedList.InvokeHandlers(this, EventArgs.Empty, true);
		}

		protected override void DisposeManagedResources()
		{
			base.DisposeManagedResources();
			_progressChangedList.ClearHandlers();
			_completedList.ClearHandlers();
		}

		private readonly EventHandlerList<ProgressEventHandler, ProgressEventArgs> _progressChangedList = 
			new EventHandlerList<ProgressEventHandler, ProgressEventArgs>((handler, sender, e) => handler(sender, e));

		private readonly EventHandlerList<EventHandler, EventArgs> _completedList = 
			new EventHandlerList<EventHandler, EventArgs>((handler, sender, e) => handler(sender, e));

		private readonly object _asyncState;
		private bool _isCompleted;
		private float _progress;
		private Exception _errorException;
	}
}
