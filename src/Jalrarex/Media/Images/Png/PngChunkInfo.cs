/*
 * Holds the name and data length of one PNG chunk together with three properties read from the
 * letter case of the name, computed once when the instance is built. PngReader creates it from
 * each chunk header it reads and PngWriter for each chunk it emits.
 */
using System;

namespace Jalrarex.Media.Images.Png
{
    public class PngChunkInfo
    {
        #region Properties

        #region Name

        private readonly string _name;

        public string Name
        {
            get { return _name; }
        }

        #endregion

        #region Length

        private readonly long _length;

        public long Length
        {
            get { return _length; }
        }

        #endregion

        #region IsCritical

        private readonly bool _isCritical;

        public bool IsCritical
        {
            get { return _isCritical; }
        }

        #endregion

        #region IsPublic

        private readonly bool _isPublic;

        public bool IsPublic
        {
            get { return _isPublic; }
        }

        #endregion

        #region IsSafeToCopy

        private readonly bool _isSafeToCopy;

        public bool IsSafeToCopy
        {
            get { return _isSafeToCopy; }
        }

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Requires a non-null name of exactly four characters and a non-negative length; the flags
        /// come from PngChunkName, so for "tEXt" the chunk is ancillary, public and safe to copy.
        /// </summary>
        public PngChunkInfo(string name, long length)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            if (name.Length != 4)
            {
                throw new ArgumentOutOfRangeException("name", name, null);
            }
            if (length < 0)
            {
                throw new ArgumentOutOfRangeException("length", length, null);
            }

            _name = name;
            _length = length;
            _isCritical = PngChunkName.IsCritical(_name);
            _isPublic = PngChunkName.IsPublic(_name);
            _isSafeToCopy = PngChunkName.IsSafeToCopy(_name);
        }

        #endregion
    }
}
