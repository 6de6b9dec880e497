/*
 * Writes the data of one PNG chunk through to the underlying stream, limited to the length in
 * PngChunkInfo, and feeds each byte to the supplied checksum. When the written byte count reaches
 * that length, the checksum value is appended as four bytes produced by the given converter.
 * Callers must therefore write exactly the declared data.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Checksums;
using Jalrarex.Utility;

namespace Jalrarex.Media.Images.Png
{
    public class ChunkOutputStream : Stream, IChunkStream
    {
        private readonly EndianBitConverter _bitConverter;
        private readonly IChecksum _checksum;
        private readonly Stream _stream;
        private readonly PngChunkInfo _chunkInfo;
        private long _position;

        public ChunkOutputStream(Stream stream, PngChunkInfo chunkInfo, IChecksum checksum, EndianBitConverter bitConverter)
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

            // A zero-length chunk gets its checksum written as soon as the stream is built.
            if (IsEnd())
                EndWrite();
        }

        public override bool CanRead { get { return false; } }
        public override bool CanWrite { get { return true; } }
        public override bool CanSeek { get { return false; } }
        public override long Length { get { return _chunkInfo.Length; } }

        public override long Position
        {
            get { return _position; }
            set { throw new NotSupportedException(); }
        }

        public PngChunkInfo ChunkInfo { get { return _chunkInfo; } }
        public string ChunkName { get { return _chunkInfo.Name; } }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // A write that would pass the declared length is refused before any byte is written:
            // with Length 13 and Position 10, count 4 throws while count 3 completes the chunk.
            if (count > Length - Position)
                throw new ArgumentOutOfRangeException("count", count, null);

            _stream.Write(buffer, offset, count);
            _checksum.Update(buffer, offset, count);
            _position += count;

            if (IsEnd())
                EndWrite();
        }

        private bool IsEnd()
        {
            return Position >= Length;
        }

        private void EndWrite()
        {
            // Only the low 32 bits of the checksum value are written.
            uint cs = (uint)_checksum.Value;
            var bytes = _bitConverter.GetBytes(cs);
            _stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Unlike the other unsupported members, Flush is passed through to the underlying stream.
        /// </summary>
        public override void Flush()
        {
            _stream.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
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
