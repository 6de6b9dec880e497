using System;

namespace Jalrarex.Async
{
	/// <summary>
	/// Starts the operations made by the added factories, no more than a limit at a time.
	/// </summary>
	public interface IAsyncOperationQueue
	{
		IAsyncOperation Add(Func<IAsyncOperation> func, object asyncState = null);

		IResultAsyncOperation Add(Func<IResultAsyncOperation> func, object asyncState = null);

		IResultAsyncOperation<T> Add<T>(Func<IResultAsyncOperation<T>> func, object asyncState = null);
	}
}
