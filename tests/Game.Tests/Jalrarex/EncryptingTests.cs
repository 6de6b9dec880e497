/*
 * Writes an 11-byte JSON text through an AES-256 encrypting stream into a file and reads it back
 * through the decrypting stream. The file length shows that the stored data is one padded block
 * with nothing added.
 */
using System.IO;
using System.Text;
using Jalrarex.Encrypting;
using Xunit;

namespace Game.Tests.Jalrarex
{
    public class EncryptingTests
    {
        [Fact]
        public void Aes256StreamsGiveBackExactlyWhatWasWritten()
        {
            using var temp = new TempFolder();
            var plain = Encoding.UTF8.GetBytes("{\"track\":7}"); // not a multiple of the block size
            using var encrypter = AesEncrypter.Aes256("a cache key");

            // Disposing the output stream flushes the final padded block before the file is read.
            using (var output = encrypter.GetOutputStream(File.Create(temp.File("data"))))
                output.Write(plain, 0, plain.Length);

            var stored = File.ReadAllBytes(temp.File("data"));
            // The 11 plain bytes become exactly one 16-byte AES block, so no header or IV is
            // stored.
            Assert.Equal(16, stored.Length);
            Assert.NotEqual(plain, stored[..plain.Length]);

            using var input = encrypter.GetInputStream(File.OpenRead(temp.File("data")));
            using var read = new MemoryStream();
            input.CopyTo(read);
            Assert.Equal(plain, read.ToArray());
        }
    }
}
