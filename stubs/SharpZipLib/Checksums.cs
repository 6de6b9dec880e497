// Stands in for the older SharpZipLib names ICSharpCode.SharpZipLib.Checksums.IChecksum/Crc32 that the PNG code uses;
// hands on to the SharpZipLib 1.4.2 package's ICSharpCode.SharpZipLib.Checksum.Crc32.
using System;

namespace ICSharpCode.SharpZipLib.Checksums
{
    public interface IChecksum
    {
        long Value { get; }
        void Reset();
        void Update(byte[] buffer);
        void Update(byte[] buffer, int offset, int count);
    }

    public class Crc32 : IChecksum
    {
        readonly ICSharpCode.SharpZipLib.Checksum.Crc32 _crc = new ICSharpCode.SharpZipLib.Checksum.Crc32();
        public long Value => _crc.Value;
        public void Reset() => _crc.Reset();
        public void Update(byte[] buffer) => _crc.Update(buffer);
        public void Update(byte[] buffer, int offset, int count) => _crc.Update(new ArraySegment<byte>(buffer, offset, count));
    }
}
