using System;

namespace Jalrarex.Async
{
	/// <summary>
	/// An operation that completes later, with progress, an error and abort.
	/// </summary>
	public interface IAsyncOperation : IDisposable
	{
		object AsyncState { get; }

		bool IsCompleted { get; }

		float Progress { get; }

		Exception ErrorException { get; }

		void Abort();

		event ProgressEventHandler ProgressChanged;

		event EventHandler Completed;
	}
}
