/*
 * Keeps a lazily created list of handlers and calls each one through an injected invoker, so the
 * list works for any handler type without knowing how to call it. InvokeHandlers runs over a copy
 * of the list, so a handler can add or remove handlers, or the list can be cleared, without
 * disturbing the loop in progress.
 */
using System;
using System.Collections.Generic;


namespace Jalrarex.Async {

internal class EventHandlerList<TEventHandler, TEventArgs> where TEventArgs : EventArgs {

private readonly EventHandlerInvoker<TEventHandler, TEventArgs> _invoker;
/// <summary>
/// Stays null until the first AddHandler and goes back to null on ClearHandlers, so every reader
/// checks for null first.
/// </summary>
private List<TEventHandler> _handlers;

public EventHandlerList(EventHandlerInvoker<TEventHandler, TEventArgs> invoker) {

	if (invoker == null)
		throw new ArgumentNullException("invoker");

	this._invoker = invoker;
}

public void AddHandler(TEventHandler handler) {
	if (this._handlers == null)
		this._handlers = new List<TEventHandler>();
	
	this._handlers.Add(handler);
}

public void RemoveHandler(TEventHandler handler) {

	if (this._handlers == null)
		return;

	this._handlers.Remove(handler);
}

public void InvokeHandler(TEventHandler handler, object sender, TEventArgs e) {
	this._invoker.Invoke(handler, sender, e);
}

public void InvokeHandlers(object sender, TEventArgs e, bool clear) {

	if (this._handlers == null)
		return;

	var handlers = new List<TEventHandler>(this._handlers);

	// With clear set, the handlers fire only once: the list is dropped before any of them runs,
	// and handlers added during the calls go into a new list.
	if (clear)
		this.ClearHandlers();
	
	foreach (var handler in handlers)
		this.InvokeHandler(handler, sender, e);
}

public void ClearHandlers() {
	this._handlers = null;
}

}

}
