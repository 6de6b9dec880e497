namespace Jalrarex.Async
{
	public delegate void AsyncOperationWork(IAsyncOperationHandle handle);
}
