/*
 * Writes an ImageInfo as the 13-byte header chunk data, in the same field order the reader
 * expects. Unlike the reader, it does not check the stream's name or length. The stream appends
 * the checksum only when its declared length is reached, which for a 13-byte chunk is right after
 * the interlace byte.
 */
using System;
using Jalrarex.Utility;

namespace Jalrarex.Media.Images.Png
{
    public class IHDRChunkWriter : IChunkWriter
    {
        private readonly ChunkOutputStream _stream;
        private readonly EndianBitConverter _bitConverter;

        public IHDRChunkWriter(ChunkOutputStream stream, EndianBitConverter bitConverter)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");
            if (bitConverter == null)
                throw new ArgumentNullException("bitConverter");

            _stream = stream;
            _bitConverter = bitConverter;
        }

        #region IChunkWriter members

        public string ChunkName { get { return "IHDR"; } }

        #endregion

        public void Write(IImageInfo value)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            _stream.Write(_bitConverter.GetBytes((uint)value.Width), 0, 4);
            _stream.Write(_bitConverter.GetBytes((uint)value.Height), 0, 4);
            // Stream.WriteByte by default goes through Write with a one-byte array, so these bytes
            // are also counted by the checksum and the length limit.
            _stream.WriteByte(value.BitDepth);
            _stream.WriteByte((byte)value.ColorType);
            _stream.WriteByte(value.CompressionMethod);
            _stream.WriteByte(value.FilterMethod);
            _stream.WriteByte(value.InterlaceMethod);
        }
    }
}
