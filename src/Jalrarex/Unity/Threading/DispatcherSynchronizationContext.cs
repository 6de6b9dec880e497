/*
 * Adapts an IDispatcher to SynchronizationContext. Post queues the callback and its state on the
 * dispatcher to run later, Send throws NotSupportedException, and copies share the same
 * dispatcher.
 */
using System;
using System.Threading;

namespace Jalrarex.Unity.Threading
{
    public class DispatcherSynchronizationContext : SynchronizationContext
    {
        private readonly IDispatcher _dispatcher;

        public DispatcherSynchronizationContext(IDispatcher dispatcher)
        {
            if (dispatcher == null)
                throw new ArgumentNullException("dispatcher");

            _dispatcher = dispatcher;
        }

        public override SynchronizationContext CreateCopy()
        {
            return new DispatcherSynchronizationContext(_dispatcher);
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            _dispatcher.Dispatch(d, state);
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            throw new NotSupportedException();
        }
    }
}
