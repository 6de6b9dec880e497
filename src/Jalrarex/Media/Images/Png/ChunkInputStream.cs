/*
 * Exposes the data of one PNG chunk as a read-only, forward-only stream over the underlying
 * stream, limited to the length in PngChunkInfo. Every byte read is fed to the supplied checksum.
 * Once the position reaches that length, the next four bytes are read as the stored checksum,
 * decoded with the given converter and compared with the computed value. The checksum object is
 * used as passed in, so anything it already holds counts toward the comparison.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Checksums;
using Jalrarex.Utility;

namespace Jalrarex.Media.Images.Png
{
    public class ChunkInputStream : Stream, IChunkStream
    {
        private readonly EndianBitConverter _bitConverter;
        private readonly IChecksum _checksum;
        private readonly Stream _stream;
        private readonly PngChunkInfo _chunkInfo;
        private long _position;

        public ChunkInputStream(Stream stream, PngChunkInfo chunkInfo, IChecksum checksum, EndianBitConverter bitConverter)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");
            if (chunkInfo == null)
                throw new ArgumentNullException("chunkInfo");
            if (checksum == null)
                throw new ArgumentNullException("checksum");
            if (bitConverter == null)
                throw new ArgumentNullException("bitConverter");

            _stream = stream;
            _chunkInfo = chunkInfo;
            _checksum = checksum;
            _bitConverter = bitConverter;

            // A zero-length chunk has no data to read, so its stored checksum is read and verified
            // right away.
            if (IsEnd())
                EndRead();
        }

        public override bool CanRead { get { return true; } }
        public override bool CanWrite { get { return false; } }
        public override bool CanSeek { get { return false; } }
        /// <summary>
        /// The declared chunk data length, not counting the four checksum bytes that follow it.
        /// </summary>
        public override long Length { get { return _chunkInfo.Length; } }

        public override long Position
        {
            get { return _position; }
            set { throw new NotSupportedException(); }
        }

        public PngChunkInfo ChunkInfo { get { return _chunkInfo; } }
        public string ChunkName { get { return _chunkInfo.Name; } }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Clamps to the bytes left in the chunk: with Length 10, Position 8 and count 4096,
            // only 2 are read. At the end this is 0, and Read returns 0 without touching the
            // underlying stream again; a negative count is returned as is.
            count = (int)Math.Min(count, Length - Position);
            if (count <= 0)
                return count;

            int read = ReadFully(_stream, buffer, offset, count);
            // A short read (the underlying stream ended) is treated as truncation and throws, rather
            // than being passed on to the caller.
            if (read != count)
                throw new PngInvalidChunkException("Unexpected EOF");

            // Only bytes actually delivered are added to the checksum, in order, so it tracks the
            // stream contents.
            _checksum.Update(buffer, offset, read);
            _position += read;

            // Verification happens inside the Read that consumes the last data byte, so a checksum
            // mismatch surfaces from that call.
            if (IsEnd())
                EndRead();

            return read;
        }

        private bool IsEnd()
        {
            return Position >= Length;
        }

        /// <summary>
        /// Consumes the four checksum bytes that follow the data and throws
        /// PngInvalidChecksumException if they differ from the computed value.
        /// </summary>
        private void EndRead()
        {
            var bytes = new byte[4];
            if (ReadFully(_stream, bytes, 0, 4) != 4)
                throw new PngInvalidChunkException("Unexpected EOF");

            var cs = _bitConverter.ToUInt32(bytes, 0);
            if (cs != _checksum.Value)
                throw new PngInvalidChecksumException(ChunkName);
        }

        /// <summary>
        /// Reads until count bytes are in or the stream ends: a stream such as CryptoStream may
        /// return fewer bytes than asked before its end.
        /// </summary>
        internal static int ReadFully(Stream stream, byte[] buffer, int offset, int count)
        {
            int total = 0, read;
            // Stops early only when a Read returns 0 or less; callers compare the total with
            // count.
            while (total < count && (read = stream.Read(buffer, offset + total, count - total)) > 0)
                total += read;
            return total;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override void Flush()
        {
            throw new NotSupportedException();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }
    }
}
