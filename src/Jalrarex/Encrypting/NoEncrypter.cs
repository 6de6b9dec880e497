/*
 * Pass-through IEncrypter that hands back the given stream unchanged for both reading and writing,
 * so data stays plain.
 */
using System.IO;


namespace Jalrarex.Encrypting {
public class NoEncrypter : DisposableObject, IEncrypter {

public NoEncrypter() {
}

public Stream GetInputStream(Stream stream) {
	return stream;
}

public Stream GetOutputStream(Stream stream) {
	return stream;
}

}

}
