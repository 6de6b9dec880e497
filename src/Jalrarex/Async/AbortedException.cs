/*
 * Exception used to fail an operation that was aborted, with a default message.
 */
using System;

namespace Jalrarex.Async
{
	public class AbortedException : Exception
	{
		public AbortedException(string message) : base(message)
		{
		}

		public AbortedException() : this ("The operation was aborted.")
		{
		}
	}
}
