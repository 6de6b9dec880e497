/*
 * Reads the fixed 13-byte image header chunk into an ImageInfo. Width and height are read as
 * 32-bit values through the converter, followed by five single bytes for bit depth, color type,
 * compression, filter and interlace methods. The constructor rejects any stream that is not over a
 * 13-byte IHDR chunk.
 */
using System;
using Jalrarex.Utility;

namespace Jalrarex.Media.Images.Png
{
    public class IHDRChunkReader : IChunkReader
    {
        private const int ChunkLength = 13;

        private readonly ChunkInputStream _stream;
        private readonly EndianBitConverter _bitConverter;

        public IHDRChunkReader(ChunkInputStream stream, EndianBitConverter bitConverter)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");
            if (bitConverter == null)
                throw new ArgumentNullException("bitConverter");
            if (stream.ChunkName != ChunkName)
                throw new ArgumentException("Invalid chunk name: " + stream.ChunkName);
            if (stream.Length != ChunkLength)
                throw new ArgumentException("Invalid chunk length: " + stream.Length);

            _stream = stream;
            _bitConverter = bitConverter;
        }

        #region IChunkReader members

        public string ChunkName { get { return "IHDR"; } }

        #endregion

        public IImageInfo Read()
        {
            var buffer = new byte[ChunkLength];
            // Reading all 13 bytes brings the chunk stream to its end, which also reads and checks
            // the stored checksum.
            int length = _stream.Read(buffer, 0, buffer.Length);
            // Zero means the chunk stream had already been read to its end; that is reported as
            // null, not as an error.
            if (length <= 0)
                return null;
            if (length != buffer.Length)
                throw new PngInvalidChunkException("Unexpected EOF");
            return Read(buffer, 0, _bitConverter);
        }

        /// <summary>
        /// Byte layout from offset: 0-3 width, 4-7 height, 8 bit depth, 9 color type, 10
        /// compression, 11 filter, 12 interlace. The uint values are cast to int, so in an
        /// unchecked context values above int.MaxValue come out negative.
        /// </summary>
        public static IImageInfo Read(byte[] buffer, int offset, EndianBitConverter bitConverter)
        {
            return new ImageInfo
                       {
                           Width = (int) bitConverter.ToUInt32(buffer, offset),
                           Height = (int) bitConverter.ToUInt32(buffer, offset + 4),
                           BitDepth = buffer[offset + 8],
                           ColorType = (ImageColorType)(buffer[offset + 9]),
                           CompressionMethod = buffer[offset + 10],
                           FilterMethod = buffer[offset + 11],
                           InterlaceMethod = buffer[offset + 12]
                       };
        }
    }
}
