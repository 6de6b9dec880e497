using System.Collections;
using Jalrarex.Async;

namespace Jalrarex.Unity
{
    public delegate IEnumerator AsyncOperationRoutine(IAsyncOperationHandle handle);
}
