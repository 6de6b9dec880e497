namespace Jalrarex.Async
{
	public delegate void ResultAsyncOperationWork(IResultAsyncOperationHandle handle);
}
