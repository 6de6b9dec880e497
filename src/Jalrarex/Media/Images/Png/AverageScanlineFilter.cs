/*
 * Implements the byte-wise Average predictor: each byte is stored as its difference from the
 * truncated mean of the byte one pixel to the left and the byte above, and Unfilter adds that mean
 * back.
 */
using System;

namespace Jalrarex.Media.Images.Png
{
    public class AverageScanlineFilter : BasicScanlineFilter
    {
        public AverageScanlineFilter(IImageInfo imageInfo) : base(imageInfo) { }

        public override byte FilterType { get { return 3; } }

        public override int Filter(IScanlineBuffer buffer, int offset, int count,
            IScanlineBuffer scanline, IScanlineBuffer priorScanline)
        {
            ValidateFilterInput(buffer, offset, count, scanline, priorScanline);

            // Distance back to the left neighbour; bytes whose index is below it (counted from the
            // start of the scanline, not from offset) use 0 as left.
            byte pixel = ImageInfo.Channels();
            for (var i = 0; i < count; ++i)
            {
                var index = i + offset;
                byte left = (index >= pixel) ? scanline[index - pixel] : (byte)0;
                byte above = (priorScanline != null) ? priorScanline[index] : (byte)0;

                // The sum is taken in int, so 200 + 100 averages to 150 without byte overflow; the
                // difference wraps, e.g. 3 - 15 becomes 244.
                buffer[index] = unchecked((byte)(scanline[index] - (left + above) / 2));
            }

            return count;
        }

        public override int Unfilter(IScanlineBuffer buffer, int offset, int count,
            IScanlineBuffer scanline, IScanlineBuffer priorScanline)
        {
            ValidateUnfilterInput(buffer, offset, count, scanline, priorScanline);

            byte pixel = ImageInfo.Channels();
            for (var i = 0; i < count; ++i)
            {
                var index = i + offset;
                // Left comes from buffer, the bytes already reconstructed in this loop, because
                // the predictor must use unfiltered values.
                byte left = (index >= pixel) ? buffer[index - pixel] : (byte)0;
                byte above = (priorScanline != null) ? priorScanline[index] : (byte)0;

                buffer[index] = unchecked((byte)(scanline[index] + (left + above) / 2));
            }

            return count;
        }
    }
}
