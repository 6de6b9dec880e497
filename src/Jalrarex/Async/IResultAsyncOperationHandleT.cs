namespace Jalrarex.Async
{
	public interface IResultAsyncOperationHandle<T> : IResultAsyncOperationHandle
	{
		void Complete(T result);
	}
}
