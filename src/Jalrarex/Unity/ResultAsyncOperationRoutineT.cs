using System.Collections;
using Jalrarex.Async;

namespace Jalrarex.Unity
{
    public delegate IEnumerator ResultAsyncOperationRoutine<T>(IResultAsyncOperationHandle<T> handle);
}
