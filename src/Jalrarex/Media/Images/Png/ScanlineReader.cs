/*
 * Reverses PNG scanline filtering on bytes handed in through SetInput, producing raw row bytes in
 * Read. Three scanline slots rotate by row number: the incoming filtered row, the previously
 * decoded row used as the upper row, and the slot receiving this row's decoded bytes. The caller
 * refills input whenever IsNeedingInput is true; Read stops there or when count bytes are
 * produced.
 */
using System;

namespace Jalrarex.Media.Images.Png
{
    public class ScanlineReader
    {
        private readonly IImageInfo _imageInfo;
        private readonly IScanlineFilterSelector _filters;

        private readonly int _bytesPerScanline;

        private readonly byte[] _buffer;
        private readonly ScanlineBuffer[] _scanlines;

        private byte[] _inputBuffer;
        private int _inputBufferOffset;
        private int _inputBufferCount;
        private int _inputBufferPosition;

        private int _totalReadedBytes;

        public ScanlineReader(IImageInfo imageInfo, IScanlineFilterSelector filters)
        {
            if (imageInfo == null)
            {
                throw (new ArgumentNullException("imageInfo"));
            }
            if (filters == null)
            {
                throw (new ArgumentNullException("filters"));
            }

            _imageInfo = imageInfo;
            _filters = filters;

            // Computed in long so that a huge width times channels cannot overflow before the
            // three-slot buffer size is checked against int.MaxValue.
            long bytesPerScanline = (long)imageInfo.Width * _imageInfo.Channels() + 1;
            if (imageInfo.Width < 0 || bytesPerScanline * 3 > int.MaxValue)
            {
                throw (new PngNotSupportedException("Unsupported image width: " + imageInfo.Width));
            }

            _bytesPerScanline = (int)bytesPerScanline;
            _buffer = new byte[_bytesPerScanline * 3];
            _scanlines = new[]
                             {
                                 new ScanlineBuffer(_buffer, 0, _bytesPerScanline),
                                 new ScanlineBuffer(_buffer, _bytesPerScanline, _bytesPerScanline),
                                 new ScanlineBuffer(_buffer, _bytesPerScanline * 2, _bytesPerScanline)
                             };
        }

        #region Properties

        public bool IsNeedingInput
        {
            get { return _inputBufferPosition >= _inputBufferCount; }
        }

        #endregion

        /// <summary>
        /// Replaces any unread input and restarts the position at zero; only the reference is kept,
        /// so buffer must stay unchanged while Read consumes it.
        /// </summary>
        public void SetInput(byte[] buffer, int offset, int count)
        {
            _inputBuffer = buffer;
            _inputBufferOffset = offset;
            _inputBufferCount = count;
            _inputBufferPosition = 0;
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            var totalReaded = 0;
            while (totalReaded < count && !IsNeedingInput)
            {
                var channels = _imageInfo.Channels();
                var scanlineIndex = _totalReadedBytes / _bytesPerScanline;
                var currentByteIndex = _totalReadedBytes % _bytesPerScanline;

                // At row start one extra byte is taken for the filter type, never past the row end
                // and never more than the input left; with 41-byte scanlines and a fresh row, a
                // request for 100 takes 41.
                var lastByteIndex = Math.Min(count - totalReaded + (currentByteIndex > 0 ? 0 : 1),
                    _bytesPerScanline - currentByteIndex);
                lastByteIndex = Math.Min(lastByteIndex, _inputBufferCount - _inputBufferPosition);

                for (var i = 0; i < lastByteIndex; i++)
                {
                    _buffer[(_totalReadedBytes + i)%_buffer.Length] = _inputBuffer[_inputBufferOffset + _inputBufferPosition + i];
                }
                _inputBufferPosition += lastByteIndex;
                _totalReadedBytes += lastByteIndex;

                // Row n's filtered bytes sit in slot n % 3, its output goes to slot (n + 2) % 3,
                // which held row n-1's filtered bytes, and row n-1's decoded bytes are in slot (n
                // + 1) % 3, so row 1 uses slots 1, 0 and 2.
                ScanlineBuffer currentScanline = _scanlines[scanlineIndex % _scanlines.Length];
                ScanlineBuffer upperScanline = scanlineIndex > 0 ? _scanlines[(scanlineIndex + 1) % _scanlines.Length] : null;
                ScanlineBuffer destinationScanline = _scanlines[(scanlineIndex + 2) % _scanlines.Length];
                destinationScanline.FilterType = 0;

                IScanlineFilter filter = _filters.Select(currentScanline.FilterType);
                if (filter == null)
                {
                    throw(new InvalidOperationException("Unknown filter type: " + currentScanline.FilterType));
                }

                // Converts scanline positions to data indices: at row start 41 bytes taken mean
                // data indices 0 to 39, and mid-row position p maps to data index p - 1.
                var scanlineFirstByteIndex = currentByteIndex + (currentByteIndex > 0 ? -1 : 0);
                var scanlineLastByteIndex = lastByteIndex + (currentByteIndex > 0 ? 0 : -1);
                var readed = filter.Unfilter(destinationScanline, scanlineFirstByteIndex, scanlineLastByteIndex, currentScanline, upperScanline);

                for (var i = 0; i < readed; i++)
                {
                    buffer[i + offset + totalReaded] = destinationScanline[scanlineFirstByteIndex + i];
                }

                totalReaded += readed;
            }

            return totalReaded;
        }
    }
}
