/*
 * Stream that forwards every read, write, seek, length and flush call to an inner stream and
 * disposes that stream only when asked to at construction. EncrypterExtensions relies on the
 * default of not disposing, so a wrapped MemoryStream outlives the stream layered on top of it.
 */
using System;
using System.IO;


namespace Jalrarex.Encrypting {


public class StreamWrapper : Stream {

private bool _disposed;
private readonly Stream _stream;
/// <summary>
/// False by default, in which case the inner stream stays open after the wrapper is disposed.
/// </summary>
private readonly bool _disposeStream;

public StreamWrapper(Stream stream, bool disposeStream = false) {

	if (stream == null)
		throw new ArgumentNullException("stream");
	
	this._stream = stream;
	this._disposeStream = disposeStream;
}

public override bool CanSeek => this._stream.CanSeek;

public override bool CanRead => this._stream.CanRead;

public override bool CanWrite => this._stream.CanWrite;

public override long Length => this._stream.Length;

public override long Position {
	get => this._stream.Position;
	set => this._stream.Position = value;
}

public override void Flush() {
	this._stream.Flush();
}

public override long Seek(long offset, SeekOrigin origin) {
	return this._stream.Seek(offset, origin);
}

public override int Read(byte[] buffer, int offset, int count) {
	return this._stream.Read(buffer, offset, count);
}

public override void Write(byte[] buffer, int offset, int count) {
	this._stream.Write(buffer, offset, count);
}

public override void SetLength(long value) {
	this._stream.SetLength(value);
}

protected virtual void DisposeManagedResources() {
	if (this._disposeStream)
		this._stream.Dispose();
}

protected virtual void DisposeUnmanagedResources() {
}

protected override void Dispose(bool disposing) {

	// Base Stream disposal runs first; the flag then keeps a repeated Dispose from disposing the
	// inner stream twice.
	base.Dispose(disposing);

	if (this._disposed)
		return;
	
	if (disposing)
		this.DisposeManagedResources();
	
	this.DisposeUnmanagedResources();

	this._disposed = true;
}

}

}
