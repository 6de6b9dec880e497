namespace Jalrarex.Async
{
	public interface IResultAsyncOperationHandle : IAsyncOperationHandle
	{
		void Complete(object result);
	}
}
