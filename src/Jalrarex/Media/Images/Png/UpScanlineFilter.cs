/*
 * Implements the Up predictor: each byte is stored as its difference from the byte at the same
 * index in the prior scanline. With no prior scanline the neighbour is 0, so the first row passes
 * through unchanged.
 */
namespace Jalrarex.Media.Images.Png
{
    public class UpScanlineFilter : BasicScanlineFilter
    {
        public UpScanlineFilter(IImageInfo imageInfo) : base(imageInfo) { }

        public override byte FilterType { get { return FilterTypes.Up; } }

        public override int Filter(IScanlineBuffer buffer, int offset, int count,
            IScanlineBuffer scanline, IScanlineBuffer priorScanline)
        {
            ValidateFilterInput(buffer, offset, count, scanline, priorScanline);

            byte pixel = ImageInfo.Channels();
            for (var i = 0; i < count; ++i)
            {
                var index = i + offset;
                byte above = (priorScanline != null) ? priorScanline[index] : (byte)0;
                // Wraps modulo 256: current 5 under an above value of 250 gives 11, and Unfilter
                // restores 11 + 250 = 261, which wraps to 5.
                buffer[index] = (byte)(scanline[index] - above);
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
                // The prior row must already be unfiltered, which ValidateUnfilterInput checks.
                byte above = (priorScanline != null) ? priorScanline[index] : (byte)0;
                buffer[index] = (byte)(scanline[index] + above);
            }

            return count;
        }
    }
}
