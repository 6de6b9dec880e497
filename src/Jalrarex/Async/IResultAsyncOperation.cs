namespace Jalrarex.Async
{
	public interface IResultAsyncOperation : IAsyncOperation
	{
		object Result { get; }
	}
}
