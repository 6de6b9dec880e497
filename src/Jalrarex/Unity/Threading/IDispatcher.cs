using System.Threading;

namespace Jalrarex.Unity.Threading
{
    public interface IDispatcher
    {
        void Dispatch(SendOrPostCallback d, object state);
    }
}
