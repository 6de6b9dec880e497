/*
 * Implements the Sub predictor: each byte is stored as its difference from the byte one pixel to
 * the left, with 0 used for bytes in the first pixel of the line.
 */
namespace Jalrarex.Media.Images.Png
{
    public class SubScanlineFilter : BasicScanlineFilter
    {
        public SubScanlineFilter(IImageInfo imageInfo) : base(imageInfo) { }

        public override byte FilterType { get { return FilterTypes.Sub; } }

        public override int Filter(IScanlineBuffer buffer, int offset, int count,
            IScanlineBuffer scanline, IScanlineBuffer priorScanline)
        {
            ValidateFilterInput(buffer, offset, count, scanline, priorScanline);

            byte pixel = ImageInfo.Channels();
            for (var i = 0; i < count; ++i)
            {
                var index = i + offset;
                byte left = (index >= pixel) ? scanline[index - pixel] : (byte)0;
                // Wraps modulo 256: current 30 with left 100 gives 186.
                buffer[index] = (byte)(scanline[index] - left);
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
                // Reads left from buffer so the sum uses the already restored value: 186 + 100 =
                // 286 wraps back to 30.
                byte left = (index >= pixel) ? buffer[index - pixel] : (byte)0;
                buffer[index] = (byte)(scanline[index] + left);
            }

            return count;
        }
    }
}
