namespace Jalrarex.Media.Images.Png
{
    public static class ImageFilterMethod
    {
        /// <summary>
        /// Five filter types chosen per scanline, the only method PNG defines.
        /// </summary>
        public const byte Adaptive = 0;
    }
}
