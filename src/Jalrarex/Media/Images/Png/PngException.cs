/*
 * Gives PNG failures one base type: PngNotSupportedException for valid but unhandled features,
 * PngInvalidChunkException for malformed chunks, and PngInvalidChecksumException below it, whose
 * message is built from the chunk name. Catching PngException therefore catches all of them.
 */
namespace Jalrarex.Media.Images.Png
{
    using System;

    public class PngException : Exception
    {
        public PngException(string message)
            : base(message)
        {
        }
    }

    public class PngNotSupportedException : PngException
    {
        public PngNotSupportedException(string message)
            : base(message)
        {
        }
    }

    public class PngInvalidChunkException : PngException
    {
        public PngInvalidChunkException(string message)
            : base(message)
        {
        }
    }

    public class PngInvalidChecksumException : PngInvalidChunkException
    {
        public PngInvalidChecksumException(string chunkName)
            : base("Invalid checksum: " + chunkName)
        {
        }
    }
}
