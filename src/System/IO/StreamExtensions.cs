/*
 * Convenience overloads on Stream that write a whole array, read into a whole buffer, and copy the
 * rest of a stream into a byte array.
 */
using System;
using System.IO;


namespace System.IO {

public static class StreamExtensions {

public static int Write(this Stream stream, byte[] bytes) {

	if (stream == null)
		throw new ArgumentNullException("stream");
	
	if (bytes == null)
		throw new ArgumentNullException("bytes");
	
	var count = bytes.Length;

	stream.Write(bytes, 0, count);

	return count;
}

/// <summary>
/// Returns the count the stream gave, which can be less than the buffer length before the end.
/// </summary>
public static int Read(this Stream stream, byte[] buffer) {

	if (stream == null)
		throw new ArgumentNullException("stream");

	if (buffer == null)
		throw new ArgumentNullException("buffer");

	var readed = stream.Read(buffer, 0, buffer.Length);

	return readed;
}

/// <summary>
/// Reads from the current position in 4096-byte chunks until a read returns 0; the source stream is
/// not disposed, and a null stream throws from the Read overload above.
/// </summary>
public static byte[] ReadToEnd(this Stream stream) {

	using (var output = new MemoryStream()) {

		var buffer = new byte[4096];
		var readed = 0;

		while ((readed = stream.Read(buffer)) > 0)
			output.Write(buffer, 0, readed);

		return output.ToArray();
	}
}

}

}
