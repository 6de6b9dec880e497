/*
 * Offers two groups of bit helpers. ToHex overloads render a byte array or an integer as
 * upper-case hexadecimal, optionally with a separator between 4-byte groups. SwapEndianness
 * overloads reverse byte order. The integer ToHex versions print the most significant byte first,
 * and the signed SwapEndianness versions reinterpret their bits through the unsigned overload of
 * the same width.
 */
using System;
using System.Text;

namespace Jalrarex.Media.Images.Png
{
    public static class BitUtility
    {
        #region ToHex variants

        /// <summary>
        /// Bytes appear in array order; with separator " ", six bytes 01..06 give "01020304 0506",
        /// the separator going after every fourth byte but never after the last.
        /// </summary>
        public static string ToHex(byte[] value, int offset, int count, String separator = null)
        {
            var sb = new StringBuilder();
            for (var i = 0; i < count; i++)
            {
                var b = value[i + offset];
                sb.Append(b.ToString("X2"));
                if (!string.IsNullOrEmpty(separator) && (i + 1) % 4 == 0 && i < count - 1)
                    sb.Append(separator);
            }
            return sb.ToString();
        }

        /// <summary>
        /// With only two bytes, (i + 1) % 4 is never 0, so the separator is never written for
        /// ushort or short; 0x1234 gives "1234".
        /// </summary>
        public static string ToHex(ushort value, String separator = null)
        {
            const int max = sizeof (ushort);
            var sb = new StringBuilder();
            for (var i = 0; i < max; i++)
            {
                // Shifts byte max - 1 - i down to the low position, so the first byte printed is
                // the most significant.
                byte b = (byte)((value >> ((max - 1 - i) * 8)) & 0xff);
                sb.Append(b.ToString("X2"));
                if (!string.IsNullOrEmpty(separator) && (i + 1) % 4 == 0 && i < max - 1)
                    sb.Append(separator);
            }
            return sb.ToString();
        }

        public static string ToHex(short value, String separator = null)
        {
            const int max = sizeof (short);
            var sb = new StringBuilder();
            for (var i = 0; i < max; i++)
            {
                byte b = (byte)((value >> ((max - 1 - i) * 8)) & 0xff);
                sb.Append(b.ToString("X2"));
                if (!string.IsNullOrEmpty(separator) && (i + 1) % 4 == 0 && i < max - 1)
                    sb.Append(separator);
            }
            return sb.ToString();
        }

        public static string ToHex(uint value, String separator = null)
        {
            const int max = sizeof (uint);
            var sb = new StringBuilder();
            for(var i = 0; i < max; i++)
            {
                byte b = (byte)((value >> ((max - 1 - i) * 8)) & 0xffU);
                sb.Append(b.ToString("X2"));
                if (!string.IsNullOrEmpty(separator) && (i + 1) % 4 == 0 && i < max - 1)
                    sb.Append(separator);
            }
            return sb.ToString();
        }

        /// <summary>
        /// For negative values the arithmetic shift fills with sign bits, but the 0xff mask keeps
        /// one byte each time, so -1 gives "FFFFFFFF".
        /// </summary>
        public static string ToHex(int value, String separator = null)
        {
            const int max = sizeof (int);
            var sb = new StringBuilder();
            for (var i = 0; i < max; i++)
            {
                byte b = (byte)((value >> ((max - 1 - i) * 8)) & 0xff);
                sb.Append(b.ToString("X2"));
                if (!string.IsNullOrEmpty(separator) && (i + 1) % 4 == 0 && i < max - 1)
                    sb.Append(separator);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Eight bytes give one separator in the middle: 1 with " " becomes "00000000 00000001".
        /// </summary>
        public static string ToHex(ulong value, String separator = null)
        {
            const int max = sizeof (ulong);
            var sb = new StringBuilder();
            for (var i = 0; i < max; i++)
            {
                byte b = (byte)((value >> ((max - 1 - i) * 8)) & 0xfful);
                sb.Append(b.ToString("X2"));
                if (!string.IsNullOrEmpty(separator) && (i + 1) % 4 == 0 && i < max - 1)
                    sb.Append(separator);
            }
            return sb.ToString();
        }

        public static string ToHex(long value, String separator = null)
        {
            const int max = sizeof (long);
            var sb = new StringBuilder();
            for (var i = 0; i < max; i++)
            {
                byte b = (byte)((value >> ((max - 1 - i) * 8)) & 0xff);
                sb.Append(b.ToString("X2"));
                if (!string.IsNullOrEmpty(separator) && (i + 1) % 4 == 0 && i < max - 1)
                    sb.Append(separator);
            }
            return sb.ToString();
        }

        #endregion

        #region SwapEndianness variants

        /// <summary>
        /// Reverses the given range of the array in place.
        /// </summary>
        public static void SwapEndianness(byte[] buffer, int offset, int count)
        {
            Array.Reverse(buffer, offset, count);
        }

        public static ushort SwapEndianness(ushort value)
        {
            ushort result = 0;
            for (var i = 0; i < sizeof (ushort) / 2; i++)
            {
                int bits = ((sizeof (ushort) - 1) - i * 2) * 8;
                // The mask and shift are done in int, and the cast drops anything shifted past 16
                // bits; 0x1234 becomes 0x3412.
                result |= (ushort) (((value & (0xff << (i * 8))) << bits));
                result |= (ushort) (((value & (0xff << (((sizeof(ushort) - 1) - i) * 8))) >> bits));
            }
            return result;
        }

        public static short SwapEndianness(short value)
        {
            return (short) SwapEndianness((ushort) value);
        }

        /// <summary>
        /// Each pass swaps byte i with byte size - 1 - i, and bits is the distance between them.
        /// For 0x11223344, pass 0 (bits 24) moves 0x44 up and 0x11 down, and pass 1 (bits 8) moves
        /// 0x33 and 0x22, giving 0x44332211.
        /// </summary>
        public static uint SwapEndianness(uint value)
        {
            uint result = 0;
            for (var i = 0; i < sizeof (uint) / 2; i++)
            {
                int bits = ((sizeof (uint) - 1) - i * 2) * 8;
                result |= ((value & ((uint)0xff << (i * 8))) << bits);
                result |= ((value & ((uint)0xff << (((sizeof(uint) - 1) - i) * 8))) >> bits);
            }
            return result;
        }

        /// <summary>
        /// In the default unchecked context the casts keep the bits, so -2 (0xFFFFFFFE) becomes
        /// 0xFEFFFFFF, which is -16777217.
        /// </summary>
        public static int SwapEndianness(int value)
        {
            return (int) SwapEndianness((uint) value);
        }

        public static ulong SwapEndianness(ulong value)
        {
            ulong result = 0;
            for (var i = 0; i < sizeof (ulong) / 2; i++)
            {
                int bits = ((sizeof (ulong) - 1) - i * 2) * 8;
                result |= ((value & ((ulong)0xff << (i * 8))) << bits);
                result |= ((value & ((ulong)0xff << (((sizeof(ulong) - 1) - i) * 8))) >> bits);
            }
            return result;
        }

        public static long SwapEndianness(long value)
        {
            return (long) SwapEndianness((ulong) value);
        }

        #endregion
    }
}
