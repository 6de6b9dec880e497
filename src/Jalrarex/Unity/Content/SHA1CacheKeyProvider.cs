/*
 * Derives a cache key by SHA-1 hashing a path and writing the digest as lowercase hexadecimal,
 * ignoring the requested type. The static helpers encode the string to bytes, hash the bytes and
 * format the digest. GetCacheKey goes through the single-argument helper, which always encodes as
 * UTF-8.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Jalrarex.Unity.Content
{
    public class SHA1CacheKeyProvider : ICacheKeyProvider
    {
        private readonly Encoding _encoding;

        public SHA1CacheKeyProvider(Encoding encoding)
        {
            if (encoding == null)
            {
                throw new ArgumentNullException("encoding");
            }

            _encoding = encoding;
        }

        public SHA1CacheKeyProvider()
            : this(Encoding.UTF8)
        { }

        private static string HexStringFromBytes(byte[] bytes)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException("bytes");
            }

            var sb = new StringBuilder();
            foreach (var b in bytes)
            {
                // "x2" gives two lowercase, zero-padded hex digits per byte, so the 20-byte SHA-1
                // digest becomes 40 characters; byte 10 becomes "0a".
                var hex = b.ToString("x2");
                sb.Append(hex);
            }
            return sb.ToString();
        }

        private static string SHA1HashString(string value, Encoding encoding)
        {
            // A null or empty value throws ArgumentException here, before any hashing.
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentException("value is null or empty");
            }

            if (encoding == null)
            {
                throw new ArgumentNullException("encoding");
            }

            byte[] bytes = encoding.GetBytes(value);
            using (var sha1 = SHA1.Create())
            {
                var hashBytes = sha1.ComputeHash(bytes);
                return HexStringFromBytes(hashBytes);
            }
        }

        private static string SHA1HashString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentException("value is null or empty");
            }

            return SHA1HashString(value, Encoding.UTF8);
        }

        /// <summary>
        /// Equal paths always give equal keys; different paths give different keys unless SHA-1
        /// collides.
        /// </summary>
        public string GetCacheKey(string path, Type type)
        {
            return SHA1HashString(path);
        }
    }
}
