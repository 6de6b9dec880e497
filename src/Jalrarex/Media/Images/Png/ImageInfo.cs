/*
 * Plain holder for the image header fields, with ToString rendering them as a JSON-like object.
 */
namespace Jalrarex.Media.Images.Png
{
    public class ImageInfo : IImageInfo
    {
        #region IImageInfo members

        public int Width { get; set; }
        public int Height { get; set; }
        public byte BitDepth { get; set; }
        public ImageColorType ColorType { get; set; }
        public byte CompressionMethod { get; set; }
        public byte FilterMethod { get; set; }
        public byte InterlaceMethod { get; set; }

        #endregion

        public override string ToString()
        {
            // Doubled braces produce literal braces, and the color type is written as its enum
            // name inside quotes.
            return string.Format(@"{{ ""width"": {0}, ""height"": {1}, ""bitDepth"": {2}, ""colorType"": ""{3}"", ""compressionMethod"": {4}, ""filterMethod"": {5}, ""interlaceMethod"": {6} }}", Width, Height, BitDepth, ColorType, CompressionMethod, FilterMethod, InterlaceMethod);
        }
    }
}
