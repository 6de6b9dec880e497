using System;

namespace Jalrarex.Async
{
	/// <summary>
	/// The side of an operation that its work uses to report progress, completion or an error.
	/// </summary>
	public interface IAsyncOperationHandle
	{
		bool IsAbortRequired { get; }

		void Complete();

		void Error(Exception errorException);

		void Progress(float progress);
	}
}
