namespace Jalrarex.Media.Images.Png
{
    /// <summary>
    /// The filter type byte that starts each scanline.
    /// </summary>
    public static class FilterTypes
    {
        public const byte None = 0;
        public const byte Sub = 1;
        public const byte Up = 2;
        public const byte Average = 3;
        public const byte Paeth = 4;
    }
}
