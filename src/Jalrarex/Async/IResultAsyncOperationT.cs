namespace Jalrarex.Async
{
	public interface IResultAsyncOperation<T> : IResultAsyncOperation
	{
		new T Result { get; }
	}
}
