using System;
using System.IO;


namespace Jalrarex.Encrypting {

/// <summary>
/// Wraps streams so that what is written is encrypted and what is read is decrypted.
/// </summary>
public interface IEncrypter : IDisposable {

Stream GetInputStream(Stream stream);

Stream GetOutputStream(Stream stream);

}

}
