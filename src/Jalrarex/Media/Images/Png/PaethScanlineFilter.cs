/*
 * Implements the Paeth predictor. For each byte it picks whichever of the left, above and
 * upper-left bytes is closest to left + above - upperLeft. Filter stores the difference from that
 * pick, and Unfilter adds it back. Neighbours outside the image (no row above, or inside the first
 * pixel) count as 0.
 */
namespace Jalrarex.Media.Images.Png
{
    public class PaethScanlineFilter : BasicScanlineFilter
    {
        public PaethScanlineFilter(IImageInfo imageInfo) : base(imageInfo) { }

        /// <summary>
        /// Ties prefer a, then b, then c. Example a 10, b 20, c 15: p is 15 and the distances are
        /// 5, 5, 0, so c wins. With a 50, b 60, c 40: p is 70 and the distances are 20, 10, 30, so
        /// b wins.
        /// </summary>
        private static byte PaethPredictor(byte a, byte b, byte c)
        {
            int p = a + b - c;
            int pa = (p >= a) ? (p - a) : (a - p);
            int pb = (p >= b) ? (p - b) : (b - p);
            int pc = (p >= c) ? (p - c) : (c - p);

            if (pa <= pb && pa <= pc)
                return a;
            
            if (pb <= pc)
                return b;

            return c;
        }

        public override byte FilterType { get { return FilterTypes.Paeth; } }

        public override int Filter(IScanlineBuffer buffer, int offset, int count,
            IScanlineBuffer scanline, IScanlineBuffer priorScanline)
        {
            ValidateFilterInput(buffer, offset, count, scanline, priorScanline);

            byte pixel = ImageInfo.Channels();
            for (var i = 0; i < count; ++i)
            {
                var index = i + offset;
                byte left = (index >= pixel) ? scanline[index - pixel] : (byte)0;
                byte above = (priorScanline != null) ? priorScanline[index] : (byte)0;
                // Upper-left needs both a prior row and a left neighbour; otherwise it is 0.
                byte upperLeft = (priorScanline != null) && (index >= pixel) ? priorScanline[index - pixel] : (byte)0;
                // The int difference is narrowed to a byte, wrapping in the default unchecked
                // context.
                buffer[index] = (byte)(scanline[index] - PaethPredictor(left, above, upperLeft));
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
                // Left is taken from buffer, already reconstructed earlier in this loop; above and
                // upper-left come from the prior row, which validation requires to be unfiltered.
                byte left = (index >= pixel) ? buffer[index - pixel] : (byte)0;
                byte above = (priorScanline != null) ? priorScanline[index] : (byte)0;
                byte upperLeft = (priorScanline != null) && (index >= pixel) ? priorScanline[index - pixel] : (byte)0;
                buffer[index] = (byte)(scanline[index] + PaethPredictor(left, above, upperLeft));
            }

            return count;
        }
    }
}
