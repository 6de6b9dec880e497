/*
 * Base for the dispose pattern: Dispose and the finalizer both go through Dispose(bool), which
 * runs the managed hook only when disposing is true and the unmanaged hook every time, while a
 * flag makes repeat calls do nothing.
 */
using System;


namespace Jalrarex {

public abstract class DisposableObject : IDisposable {

private bool _disposed;

protected DisposableObject() {
}

public void Dispose() {
	this.Dispose(true);
	// After an explicit Dispose the finalizer would only find the flag set, so it is skipped.
	GC.SuppressFinalize(this);
}

protected void Dispose(bool disposing) {

	if (this._disposed)
		return;
	
	if (disposing)
		this.DisposeManagedResources();
	
	this.DisposeUnmanagedResources();

	this._disposed = true;
}

protected virtual void DisposeManagedResources() {
}

protected virtual void DisposeUnmanagedResources() {
}

~DisposableObject() {
	this.Dispose(false);
}

}

}
