/*
 * Byte and string helpers over IEncrypter that push a whole buffer through its output or input
 * stream in memory. String encryption encodes text to bytes, encrypts them and returns Base64;
 * string decryption reverses those steps, so both sides must use the same encoding and equally
 * configured encrypters.
 */
using System;
using System.IO;
using System.Text;


namespace Jalrarex.Encrypting {

public static class EncrypterExtensions {

public static byte[] Encrypt(this IEncrypter encrypter, byte[] input) {

	if (encrypter == null)
		throw new ArgumentNullException("encrypter");
	
	if (input == null)
		throw new ArgumentNullException("input");

	using (var outputStream = new MemoryStream()) {

		// The memory stream sits behind a StreamWrapper that does not own it, so disposing the
		// transform stream closes only the wrapper and the memory stream still holds the bytes for
		// ToArray.
		using (var stream = new StreamWrapper(outputStream)) {
			// Disposing the transform stream before copying out completes it; for a CryptoStream
			// this writes the padded last block.
			using (var transformStream = encrypter.GetOutputStream(stream))
				transformStream.Write(input, 0, input.Length);
		}
		
		return outputStream.ToArray();
	}
}

public static byte[] Decrypt(this IEncrypter encrypter, byte[] input) {

	if (encrypter == null)
		throw new ArgumentNullException("encrypter");
	
	if (input == null)
		throw new ArgumentNullException("input");
	
	using (var outputStream = new MemoryStream()) {
		using (var inputStream = new MemoryStream(input)) {
			using (var transformStream = encrypter.GetInputStream(inputStream)) {

				// Decrypted bytes are copied in 4096-byte chunks until the transform stream
				// returns 0; a padding or key mismatch surfaces as an exception from Read.
				var buffer = new byte[4096];
				var readed = 0;

				while ((readed = transformStream.Read(buffer, 0, buffer.Length)) > 0)
					outputStream.Write(buffer, 0, readed);
			}
		}
		
		return outputStream.ToArray();
	}
}

public static string Encrypt(this IEncrypter encrypter, string input, Encoding encoding) {

	if (encrypter == null)
		throw new ArgumentNullException("encrypter");
	
	if (input == null)
		throw new ArgumentNullException("input");
	
	if (encoding == null)
		throw new ArgumentNullException("encoding");

	var inputBytes = encoding.GetBytes(input);
	var outputBytes = encrypter.Encrypt(inputBytes);
	var outputData = Convert.ToBase64String(outputBytes);

	return outputData;
}

public static string Encrypt(this IEncrypter encrypter, string input) {

	return encrypter.Encrypt(input, Encoding.UTF8);
}

public static string Decrypt(this IEncrypter encrypter, string input, Encoding encoding) {

	if (encrypter == null)
		throw new ArgumentNullException("encrypter");
	
	if (input == null)
		throw new ArgumentNullException("input");
	
	if (encoding == null)
		throw new ArgumentNullException("encoding");

	// The input must be valid Base64, otherwise Convert throws a FormatException before any
	// decryption.
	var inputBytes = Convert.FromBase64String(input);
	var outputBytes = encrypter.Decrypt(inputBytes);
	var outputData = encoding.GetString(outputBytes);

	return outputData;
}

public static string Decrypt(this IEncrypter encrypter, string input) {

	return encrypter.Decrypt(input, Encoding.UTF8);
}
}

}
