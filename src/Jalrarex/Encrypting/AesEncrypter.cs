/*
 * Wraps a configured AesManaged so callers get encrypting or decrypting streams layered over their
 * own streams, writing through one and reading through the other. The Aes256 factories build a
 * CBC, PKCS7 manager with a 256-bit key and one fixed initialization vector shared by every
 * instance they create. The string overload first turns text into exactly 32 key bytes. Disposal
 * clears the manager only when this instance owns it.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;


namespace Jalrarex.Encrypting {

public class AesEncrypter : DisposableObject, IEncrypter {

private readonly bool _disposeManager;
private readonly AesManaged _manager;

private const int Aes256KeyLength = 32;
private const int Aes256BlockLength = 16;
private const int Aes256KeySize = 256;
private const int Aes256BlockSize = 128;

public AesEncrypter(AesManaged manager, bool disposeManager = true) {

	if (manager == null)
		throw new ArgumentNullException("manager");

	this._manager = manager;
	this._disposeManager = disposeManager;
}

public Stream GetOutputStream(Stream stream) {

	if (stream == null)
		throw new ArgumentNullException("stream");

	// Each call creates a new transform, so streams opened from the same instance do not share
	// cipher state.
	var transformStream = this._manager.CreateEncryptor();

	// Written bytes reach the target encrypted; the final padded block is written only when the
	// CryptoStream is flushed with its final block or disposed.
	return new CryptoStream(stream, transformStream, CryptoStreamMode.Write);
}

public Stream GetInputStream(Stream stream) {

	if (stream == null)
		throw new ArgumentNullException("stream");

	var transformStream = this._manager.CreateDecryptor();

	return new CryptoStream(stream, transformStream, CryptoStreamMode.Read);
}

protected override void DisposeManagedResources() {

	base.DisposeManagedResources();

	// With disposeManager false the caller keeps ownership of the manager and must clear it.
	if (this._disposeManager)
		this._manager.Clear();
}

private static readonly byte[] Aes256EmptyInitializationVector = new byte[Aes256BlockLength];

public static AesEncrypter Aes256(byte[] key) {

	if (key == null)
		throw new ArgumentNullException("key");

	// Only exactly 32 bytes, that is 256 bits, pass; 16- or 24-byte AES keys are rejected here.
	if (key.Length != Aes256KeyLength)
		throw new ArgumentNullException($"{Aes256KeySize} bits size of the key is required.");

	var manager = new AesManaged {
		KeySize = Aes256KeySize,
		BlockSize = Aes256BlockSize,
		Mode = CipherMode.CBC,
		Padding = PaddingMode.PKCS7,
		IV = Aes256EmptyInitializationVector,
		Key = key
	};

	return new AesEncrypter(manager);
}

public static AesEncrypter Aes256(string key, Encoding encoding) {

	// A null or empty key is rejected before it is encoded.
	if (string.IsNullOrEmpty(key))
		throw new ArgumentException("key is null or empty");
		
	if (encoding == null)
		throw new ArgumentNullException("encoding");
	
	var keyBytes = encoding.GetBytes(key);

	// Shorter encodings are padded with zero bytes and longer ones are cut to 32: the text "abc"
	// in UTF-8 gives 3 bytes followed by 29 zeros, while a 40-byte encoding keeps only its first
	// 32 bytes.
	if (keyBytes.Length != Aes256KeyLength) {
		var keyBytes32 = new byte[Aes256KeyLength];
		Array.Copy(keyBytes, keyBytes32, Math.Min(keyBytes.Length, keyBytes32.Length));
		keyBytes = keyBytes32;
	}
	
	return Aes256(keyBytes);
}

public static AesEncrypter Aes256(string key) {
	
	return Aes256(key, Encoding.UTF8);
}

}

}
