using System;

namespace Jalrarex.Media.Images.Png
{
    /// <summary>
    /// Attempts to automatically select an appropriate filter type
    /// </summary>
    /// <remarks>
    /// Algorithm base on recommendations from [RFC], 12.8 Filter Selection
    /// </remarks>
    public class ScanlineFilterWriteStrategy : IScanlineFilterWriteStrategy
    {
        private byte _currentType;
        /// <summary>
        /// Weighted sum per filter type, indexed by type 0 to 4. They are never updated here, so
        /// every entry stays 0.
        /// </summary>
        private double[] _lastSums = new double[5];

        // a bias slightly favoring Paeth filter, see
        // http://optipng.sourceforge.net/pngtech/reverse_engineering_png.html
        private double[] _preference = new[] { 1.1, 1.1, 1.1, 1.1, 1.2 };

        public ScanlineFilterWriteStrategy()
        {
        }

        #region IScanlineFilterWriteStrategy members

        public byte Select(IScanlineBuffer scanline, IScanlineBuffer priorScanline)
        {
            // Once a type other than None has been picked, it is returned for every later line
            // without another choice being made.
            if (_currentType == FilterTypes.None)
            {
                // always use Sub filter for first line, no need to try others
                if (priorScanline == null)
                {
                    _currentType = FilterTypes.Sub;
                }
                else
                {
                    // try all filters to determine best
                    double low = Double.MaxValue;
                    double sum = 0;

                    // Each sum is divided by its weight, so a higher preference makes a type look
                    // cheaper. Because of <=, the last type wins a tie.
                    for (byte type = 0; type < _lastSums.Length; ++type)
                    {
                        // take preference of each filter type into account
                        sum = _lastSums[type];
                        sum /= _preference[type];

                        // filter with lowest sum is best for this data
                        if (sum <= low)
                        {
                            low = sum;
                            _currentType = type;
                        }
                    }
                }
            }

            return _currentType;
        }

        #endregion

    }
}
