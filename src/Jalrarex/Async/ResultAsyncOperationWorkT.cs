namespace Jalrarex.Async
{
	public delegate void ResultAsyncOperationWork<T>(IResultAsyncOperationHandle<T> handle);
}
