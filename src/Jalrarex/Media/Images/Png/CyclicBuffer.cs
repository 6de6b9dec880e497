/*
 * Presents length bytes of an array, starting at offset, as an indexable buffer whose positions
 * wrap around the end of the array.
 */
using System;

namespace Jalrarex.Media.Images.Png
{
    public class CyclicBuffer : IBuffer
    {
        private readonly byte[] _data;
        private readonly int _offset;
        private readonly int _length;

        public CyclicBuffer(byte[] data, int offset, int length)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            _data = data;
            _offset = offset;
            _length = length;
        }

        /// <summary>
        /// Views the whole array starting at position 0.
        /// </summary>
        public CyclicBuffer(byte[] data) : this(data, 0, data.Length)
        {
        }

        #region IBuffer members

        public int Length { get { return _length; } }

        public byte GetValue(int index)
        {
            // The index is checked against the view length only, before the offset is applied.
            if (index < 0 || index > _length - 1)
                throw new ArgumentOutOfRangeException("index", index, null);

            // Wraps into the array: with an 8-byte array, offset 6 and length 4, indexes 0..3 map
            // to 6, 7, 0 and 1.
            index = (index + _offset)%_data.Length;
            return _data[index];
        }

        public void SetValue(int index, byte value)
        {
            if (index < 0 || index > _length - 1)
                throw new ArgumentOutOfRangeException("index", index, null);

            index = (index + _offset)%_data.Length;
            _data[index] = value;
        }

        public byte this[int index]
        {
            get { return GetValue(index); }
            set { SetValue(index, value); }
        }

        #endregion
    }
}
