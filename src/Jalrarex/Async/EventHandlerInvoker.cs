using System;

namespace Jalrarex.Async
{
	internal delegate void EventHandlerInvoker<TEventHandler, TEventArgs>(TEventHandler handler, object sender, TEventArgs e)
		where TEventArgs : EventArgs;
}
