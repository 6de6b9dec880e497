namespace Jalrarex.Media.Images.Png
{
    /// <summary>
    /// The bytes of one scanline, with the filter type byte kept apart from them.
    /// </summary>
    public interface IScanlineBuffer : IBuffer
    {
        byte FilterType { get; set; }
    }
}
