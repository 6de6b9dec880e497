/*
 * Presents a slice of a shared byte array as one PNG scanline: the slice's first byte is the
 * filter type and the rest are the row's data bytes. PngWriter and ScanlineReader lay three such
 * slices side by side over one array.
 */
using System;

namespace Jalrarex.Media.Images.Png
{
    public class ScanlineBuffer : IScanlineBuffer
    {
        private readonly byte[] _data;
        private readonly int _offset;
        private readonly int _length;

        /// <summary>
        /// Checks that the slice fits inside data; Length is count minus one because the filter
        /// byte is excluded.
        /// </summary>
        public ScanlineBuffer(byte[] data, int offset, int count)
        {
            if (data == null)
            {
                throw (new ArgumentNullException("data"));
            }
            if (offset < 0)
            {
                throw (new ArgumentOutOfRangeException("offset", offset, null));
            }
            if (offset + count > data.Length)
            {
                throw (new ArgumentOutOfRangeException("count", count, null));
            }

            _data = data;
            _offset = offset;
            _length = count - 1;
        }

        public ScanlineBuffer(byte[] data) : this(data, 0, data.Length)
        {
        }

        #region IScanlineBuffer Members

        public byte FilterType
        {
            get { return _data[_offset]; }
            set { _data[_offset] = value; }
        }

        #region IBuffer Members

        public int Length
        {
            get { return _length; }
        }

        #endregion

        public byte GetValue(int index)
        {
            if (index < 0 || index > _length - 1)
            {
                throw (new ArgumentOutOfRangeException("index", index, null));
            }

            // Data index 0 is the byte after the filter type: with offset 41, index 0 reads
            // data[42] and the last index of a 41-byte slice reads data[81].
            return _data[index + _offset + 1];
        }

        public void SetValue(int index, byte value)
        {
            if (index < 0 || index > _length - 1)
            {
                throw (new ArgumentOutOfRangeException("index", index, null));
            }

            _data[index + _offset + 1] = value;
        }

        public byte this[int index]
        {
            get { return GetValue(index); }
            set { SetValue(index, value); }
        }

        #endregion
    }
}
