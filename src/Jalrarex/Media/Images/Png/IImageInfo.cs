namespace Jalrarex.Media.Images.Png
{
    /// <summary>
    /// The fields of the IHDR chunk.
    /// </summary>
    public interface IImageInfo
    {
        int Width { get; }
        int Height { get; }
        byte BitDepth { get; }
        ImageColorType ColorType { get; }
        byte CompressionMethod { get; }
        byte FilterMethod { get; }
        byte InterlaceMethod { get; }
    }
}
