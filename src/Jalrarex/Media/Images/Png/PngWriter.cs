/*
 * Encodes raw pixel rows into a PNG stream as they are pushed in: the first Write emits the
 * signature and IHDR, each call copies bytes into alternating row slots, filters them into a third
 * slot and feeds the result to a Deflater, and compressed output is gathered into IDAT chunks of
 * up to 32768 bytes. Once Height rows have arrived the deflater is finished, the last IDAT and an
 * IEND are written, and further calls throw. Input is counted as one byte per channel sample.
 */
using System;
using System.IO;
using Jalrarex.Utility;
using ICSharpCode.SharpZipLib.Checksums;
using Zlib = ICSharpCode.SharpZipLib.Zip.Compression;

namespace Jalrarex.Media.Images.Png
{
    public class PngWriter
    {
        #region Fields

        private readonly Stream _stream;
        private readonly EndianBitConverter _bitConverter;

        private readonly IChecksum _checksum = new Crc32();

        private readonly System.Text.Encoding _encoding = System.Text.Encoding.ASCII;

        private readonly byte[] _buffer = new byte[4096];

        private readonly IImageInfo _imageInfo;
        private readonly IScanlineFilterSelector _filters;

        /// <summary>
        /// Raw bytes per row are Width times Channels; a scanline adds one leading filter-type
        /// byte, so a 10-pixel RGBA row is 40 bytes and its scanline 41.
        /// </summary>
        private readonly int _bytesPerLine;
        private readonly int _bytesPerScanline;

        /// <summary>
        /// Slots 0 and 1 alternate as current and previous raw row, and slot 2 receives the
        /// filtered row that is compressed.
        /// </summary>
        private readonly byte[] _scanlinesBuffer;
        private readonly ScanlineBuffer[] _scanlines;
        private readonly IScanlineFilterWriteStrategy _filterWriteStrategy = new ScanlineFilterWriteStrategy();

        private bool _isFirstPass = true;

        private readonly Zlib::Deflater _deflater = new Zlib::Deflater();

        /// <summary>
        /// Compressed bytes waiting to become one IDAT chunk; _chunkBufferPosition is its fill
        /// level.
        /// </summary>
        private readonly byte[] _chunkBuffer = new byte[0x8000];

        /// <summary>
        /// Raw bytes accepted so far; it gives the current row and the position inside it, and
        /// reaching _totalBytesToWrite ends the image.
        /// </summary>
        private int _totalWritenBytes;
        private readonly int _totalBytesToWrite;

        private bool _isCompleted;

        private int _chunkBufferPosition;

        #endregion

        #region Constructors

        public PngWriter(Stream stream, IImageInfo imageInfo, EndianBitConverter bitConverter)
        {
            if (stream == null)
            {
                throw (new ArgumentNullException("stream"));
            }
            if (imageInfo == null)
            {
                throw (new ArgumentNullException("imageInfo"));
            }
            if (bitConverter == null)
            {
                throw (new ArgumentNullException("bitConverter"));
            }

            _stream = stream;
            _imageInfo = imageInfo;
            _bitConverter = bitConverter;
            _filters = new BasicScanlineFilterSelector(_imageInfo);

            _bytesPerLine = _imageInfo.Width * _imageInfo.Channels();
            _bytesPerScanline = _bytesPerLine + 1;
            _scanlinesBuffer = new byte[_bytesPerScanline * 3];
            _scanlines = new[]
                             {
                                 new ScanlineBuffer(_scanlinesBuffer, 0, _bytesPerScanline),
                                 new ScanlineBuffer(_scanlinesBuffer, _bytesPerScanline, _bytesPerScanline),
                                 new ScanlineBuffer(_scanlinesBuffer, _bytesPerScanline * 2, _bytesPerScanline)
                             };

            _totalBytesToWrite = _imageInfo.Height * _bytesPerLine;
        }

        public PngWriter(Stream stream, IImageInfo imageInfo) : this(stream, imageInfo, new BigEndianBitConverter())
        {
        }

        #endregion

        #region Methods

        #region Properties

        public IImageInfo ImageInfo
        {
            get { return _imageInfo; }
        }

        #endregion

        public void Write(byte[] buffer, int offset, int count)
        {
            if (_isCompleted)
            {
                throw (new PngException(string.Empty));
            }

            if (_isFirstPass)
            {
                _stream.Write(PngReader.SIGNATURE);

                // IHDR data is 13 bytes; the fresh Crc32 is fed the name before the
                // ChunkOutputStream takes it.
                var chunkInfo = new PngChunkInfo(PngChunkName.IHDR, 13);

                _stream.Write(_bitConverter.GetBytes((uint)chunkInfo.Length));
                var chunkNameBytes = _encoding.GetBytes(chunkInfo.Name);
                _stream.Write(chunkNameBytes);
                _checksum.Update(chunkNameBytes);
                using (var chunkStream = new ChunkOutputStream(_stream, chunkInfo, _checksum, _bitConverter))
                {
                    var chunkWriter = new IHDRChunkWriter(chunkStream, _bitConverter);
                    chunkWriter.Write(_imageInfo);
                }

                _isFirstPass = false;
            }

            var totalWrited = 0;
            // With a zero total, as for zero height, the loop is skipped and the first call writes
            // only signature, IHDR and IEND.
            var atEnd = _totalWritenBytes >= _totalBytesToWrite;
            while (totalWrited < count && !atEnd)
            {
                var scanlineIndex = _totalWritenBytes / _bytesPerLine;
                var currentByteIndex = _totalWritenBytes % _bytesPerLine;
                // Bytes taken this step are what is left of the input or of the current row,
                // whichever is smaller, so one step never crosses a row boundary.
                var lastByteIndex = Math.Min(count - totalWrited, _bytesPerLine - currentByteIndex);

                // Row parity picks slot 0 or 1 and the +1 skips the filter-type byte: with 41-byte
                // scanlines, row 3 byte 5 lands at (123 + 5 + 1) % 82 = 47, which is data index 5
                // of slot 1.
                Buffer.BlockCopy(buffer, offset + totalWrited, _scanlinesBuffer,
                    (scanlineIndex * _bytesPerScanline + currentByteIndex + 1) % (_bytesPerScanline * 2),
                    lastByteIndex);

                ScanlineBuffer currentScanline = _scanlines[scanlineIndex % 2];
                // Row 0 has no previous row, so the filters get null for it.
                var upperScanline = scanlineIndex > 0 ? _scanlines[(scanlineIndex + 1) % 2] : null;
                ScanlineBuffer destinationScanline = _scanlines[2];

                byte newFilterType = 0;
                // The filter type is chosen only at the start of a row and stored in the output
                // slot; later pieces of the same row reuse it.
                if (currentByteIndex > 0)
                {
                    newFilterType = destinationScanline.FilterType;
                }
                else
                {
                    newFilterType = _filterWriteStrategy.Select(currentScanline, upperScanline);
                    destinationScanline.FilterType = newFilterType;
                }

                IScanlineFilter newFilter = _filters.Select(newFilterType);
                if (newFilter == null)
                {
                    throw (new InvalidOperationException("Unknown filter type: " + newFilterType));
                }

                int writed = newFilter.Filter(destinationScanline, currentByteIndex, lastByteIndex, currentScanline,
                    upperScanline);

                // At row start the input begins at the output slot's filter byte and includes it,
                // so 40 bytes give offset 82 and length 41; mid-row it skips that byte, so 20
                // bytes at position 20 give offset 103 and length 20.
                _deflater.SetInput(_scanlinesBuffer, _bytesPerScanline * 2 + currentByteIndex + (currentByteIndex > 0 ? 1 : 0), lastByteIndex + (currentByteIndex > 0 ? 0 : 1));

                totalWrited += writed;
                _totalWritenBytes += lastByteIndex;

                atEnd = _totalWritenBytes >= _totalBytesToWrite;
                if (atEnd)
                {
                    // Finish lets the Deflater flush its remaining output in the loop below.
                    _deflater.Finish();
                }

                bool finished = false;
                // Pulls compressed bytes until Deflate returns none for the input given so far,
                // never taking more than the free space in _chunkBuffer.
                while (!finished)
                {
                    int chunkFreeCount = Math.Min(_buffer.Length, _chunkBuffer.Length - _chunkBufferPosition);
                    int compressed = _deflater.Deflate(_buffer, 0, chunkFreeCount);
                    finished = compressed <= 0;
                    if (!finished)
                    {
                        Buffer.BlockCopy(_buffer, 0, _chunkBuffer, _chunkBufferPosition, compressed);
                        _chunkBufferPosition += compressed;
                    }

                    // An IDAT chunk is written when the buffer is full, or at the end with
                    // whatever remains.
                    if (_chunkBufferPosition >= _chunkBuffer.Length || (finished && atEnd))
                    {
                        int chunkLength = _chunkBufferPosition;
                        var chunkInfo = new PngChunkInfo(PngChunkName.IDAT, chunkLength);

                        // Each IDAT gets a restarted CRC seeded with its name.
                        _checksum.Reset();
                        _stream.Write(_bitConverter.GetBytes((uint)chunkInfo.Length));
                        var chunkNameBytes = _encoding.GetBytes(chunkInfo.Name);
                        _stream.Write(chunkNameBytes);
                        _checksum.Update(chunkNameBytes);

                        using (var chunkStream = new ChunkOutputStream(_stream, chunkInfo, _checksum, _bitConverter))
                        {
                            chunkStream.Write(_chunkBuffer, 0, _chunkBufferPosition);
                        }

                        _chunkBufferPosition = 0;
                    }
                }
            }

            // IEND carries no data, so its CRC covers only the name bytes.
            if (atEnd)
            {
                _checksum.Reset();
                _stream.Write(_bitConverter.GetBytes(0u));
                var chunkNameBytes = _encoding.GetBytes(PngChunkName.IEND);
                _checksum.Update(chunkNameBytes);
                _stream.Write(chunkNameBytes);
                _stream.Write(_bitConverter.GetBytes((uint)_checksum.Value));

                // Further Write calls now throw PngException.
                _isCompleted = true;
            }
        }

        #endregion
    }
}
