/*
 * Maps a filter type byte to one of five filter instances, built once in the constructor over the
 * same image description and returned again on every later Select.
 */
using System;
using System.Collections.Generic;

namespace Jalrarex.Media.Images.Png
{
    /// <summary>
    /// Basic implementation of IScanlineFilterSelector
    /// </summary>
    public class BasicScanlineFilterSelector : IScanlineFilterSelector
    {
        private readonly IImageInfo _imageInfo;
        private readonly IDictionary<byte, IScanlineFilter> _filters;

        public BasicScanlineFilterSelector(IImageInfo imageInfo)
        {
            if (imageInfo == null)
                throw new ArgumentNullException("imageInfo");

            _imageInfo = imageInfo;

            // Keys are the FilterTypes constants, so the selector covers exactly the five types
            // None, Sub, Up, Average and Paeth.
            _filters = new Dictionary<byte, IScanlineFilter>
                                {
                                    {FilterTypes.None, new NoneScanlineFilter(_imageInfo)},
                                    {FilterTypes.Sub, new SubScanlineFilter(_imageInfo)},
                                    {FilterTypes.Up, new UpScanlineFilter(_imageInfo)},
                                    {FilterTypes.Average, new AverageScanlineFilter(_imageInfo)},
                                    {FilterTypes.Paeth, new PaethScanlineFilter(_imageInfo)}
                                };
        }

        #region IScanlineFilterSelector members

        /// <summary>
        /// An unknown type returns null instead of throwing, so callers must check the result
        /// before use.
        /// </summary>
        public IScanlineFilter Select(byte type)
        {
            IScanlineFilter result = null;
            _filters.TryGetValue(type, out result);

            return result;
        }

        #endregion
    }
}
