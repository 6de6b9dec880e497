namespace Jalrarex.Media.Images.Png
{
    public static class ImageInterlaceMethod
    {
        public const byte None = 0;
    }
}
