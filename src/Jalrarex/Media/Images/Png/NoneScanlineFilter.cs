/*
 * Filter type None: both directions copy the scanline bytes into buffer unchanged, after the same
 * validation the other filters apply.
 */
namespace Jalrarex.Media.Images.Png
{
    public class NoneScanlineFilter : BasicScanlineFilter
    {
        public NoneScanlineFilter(IImageInfo imageInfo)
            : base(imageInfo)
        {
        }

        public override byte FilterType
        {
            get { return FilterTypes.None; }
        }

        public override int Filter(IScanlineBuffer buffer, int offset, int count,
                                   IScanlineBuffer scanline, IScanlineBuffer priorScanline)
        {
            // Validation still runs, so even this copy requires an unfiltered prior scanline and
            // an unfiltered current one.
            ValidateFilterInput(buffer, offset, count, scanline, priorScanline);

            for (var i = 0; i < count; ++i)
            {
                var index = i + offset;
                buffer[index] = scanline[index];
            }

            return count;
        }

        public override int Unfilter(IScanlineBuffer buffer, int offset, int count,
                                     IScanlineBuffer scanline, IScanlineBuffer priorScanline)
        {
            // Unfiltering checks that the scanline is tagged None before copying it.
            ValidateUnfilterInput(buffer, offset, count, scanline, priorScanline);

            for (var i = 0; i < count; ++i)
            {
                var index = i + offset;
                buffer[index] = scanline[index];
            }

            return count;
        }
    }
}
