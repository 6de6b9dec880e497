namespace Jalrarex.Media.Images.Png
{
    public static class ImageCompressionMethod
    {
        /// <summary>
        /// Deflate with a 32K window, the only method PNG defines.
        /// </summary>
        public const byte Default = 0;
    }
}
