using Jalrarex.Async;

namespace Jalrarex.Unity
{
    /// <summary>
    /// Runs routines as coroutines and hands back an operation for each.
    /// </summary>
    public interface ICoroutineHost
    {
        IAsyncOperation ExecuteAsync(AsyncOperationRoutine routine, object asyncState);

        IResultAsyncOperation ExecuteAsync(ResultAsyncOperationRoutine routine, object asyncState);

        IResultAsyncOperation<T> ExecuteAsync<T>(ResultAsyncOperationRoutine<T> routine, object asyncState);
    }
}
