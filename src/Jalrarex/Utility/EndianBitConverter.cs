using System;

namespace Jalrarex.Utility
{
    /// <summary>
    /// Converts integers to and from bytes in a fixed byte order, whatever the machine's order is.
    /// </summary>
    public abstract class EndianBitConverter
    {
        /// <summary>
        /// True when the lowest byte comes first.
        /// </summary>
        protected abstract bool IsLittleEndian { get; }

        public ushort ToUInt16(byte[] value, int startIndex)
        {
            return (ushort)FromBytes(value, startIndex, 2);
        }

        public uint ToUInt32(byte[] value, int startIndex)
        {
            return (uint)FromBytes(value, startIndex, 4);
        }

        public byte[] GetBytes(ushort value)
        {
            return ToBytes(value, 2);
        }

        public byte[] GetBytes(uint value)
        {
            return ToBytes(value, 4);
        }

        private ulong FromBytes(byte[] value, int startIndex, int count)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            if (startIndex < 0 || startIndex > value.Length - count)
                throw new ArgumentOutOfRangeException("startIndex", startIndex, null);

            ulong result = 0;
            for (int i = 0; i < count; i++)
            {
                int index = IsLittleEndian ? startIndex + count - 1 - i : startIndex + i;
                result = (result << 8) | value[index];
            }

            return result;
        }

        private byte[] ToBytes(ulong value, int count)
        {
            var result = new byte[count];
            for (int i = 0; i < count; i++)
            {
                int index = IsLittleEndian ? i : count - 1 - i;
                result[index] = (byte)(value >> (i * 8));
            }

            return result;
        }
    }
}
