/*
 * Base class for the scanline filters: it holds the image description each filter reads its pixel
 * stride from, and it provides the validation every Filter and Unfilter calls first. Filtering
 * requires both the current and prior scanlines to be unfiltered (FilterTypes.None). Unfiltering
 * requires the current scanline to carry this filter's own type and the prior one to be unfiltered
 * already.
 */
using System;

namespace Jalrarex.Media.Images.Png
{
    /// <summary>
    /// Base implementation of IScanlineFilter
    /// </summary>
    /// <remarks>
    /// All subclasses should derive from this class
    /// </remarks>
    public abstract class BasicScanlineFilter : IScanlineFilter
    {
        private readonly IImageInfo _imageInfo;

        #region IScanlineFilter members

        public abstract byte FilterType { get; }
        public abstract int Filter(IScanlineBuffer buffer, int offset, int count, IScanlineBuffer scanline, IScanlineBuffer priorScanline);
        public abstract int Unfilter(IScanlineBuffer buffer, int offset, int count, IScanlineBuffer scanline, IScanlineBuffer priorScanline);

        #endregion

        public BasicScanlineFilter(IImageInfo imageInfo)
        {
            if (imageInfo == null)
                throw new ArgumentNullException("imageInfo");

            _imageInfo = imageInfo;
        }

        public IImageInfo ImageInfo { get { return _imageInfo; } }

        /// <summary>
        /// Only buffer and scanline are checked; offset and count are not range-checked, and a null
        /// priorScanline is allowed and means there is no row above.
        /// </summary>
        protected void ValidateInput(IScanlineBuffer buffer, int offset, int count,
            IScanlineBuffer scanline, IScanlineBuffer priorScanline)
        {
            if (buffer == null)
                throw new ArgumentNullException("buffer");
            if (scanline == null)
                throw new ArgumentNullException("scanline");
        }

        protected void ValidateFilterInput(IScanlineBuffer buffer, int offset, int count,
            IScanlineBuffer scanline, IScanlineBuffer priorScanline)
        {
            ValidateInput(buffer, offset, count, scanline, priorScanline);
            // The filters predict from the raw bytes of the row above, so a prior scanline still
            // in filtered form is rejected with PngException.
            if (priorScanline != null && priorScanline.FilterType != FilterTypes.None)
                throw new PngException("Invalid filter type of prior scanline: " + priorScanline.FilterType);
            if (scanline.FilterType != FilterTypes.None)
                throw new PngException("Invalid filter type of scanline: " + scanline.FilterType);
        }

        protected void ValidateUnfilterInput(IScanlineBuffer buffer, int offset, int count,
            IScanlineBuffer scanline, IScanlineBuffer priorScanline)
        {
            ValidateInput(buffer, offset, count, scanline, priorScanline);
            if (priorScanline != null && priorScanline.FilterType != FilterTypes.None)
                throw new PngException("Invalid filter type of prior scanline: " + priorScanline.FilterType);
            // A scanline can only be undone by the filter whose type it is tagged with.
            if (scanline.FilterType != FilterType)
                throw new PngException("Invalid filter type of scanline: " + scanline.FilterType);
        }
    }
}
