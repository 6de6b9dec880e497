using System.Collections;
using Jalrarex.Async;

namespace Jalrarex.Unity
{
    public delegate IEnumerator ResultAsyncOperationRoutine(IResultAsyncOperationHandle handle);
}
