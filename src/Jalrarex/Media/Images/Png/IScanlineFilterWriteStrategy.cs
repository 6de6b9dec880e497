namespace Jalrarex.Media.Images.Png
{
    /// <summary>
    /// Chooses the filter type to write a scanline with.
    /// </summary>
    public interface IScanlineFilterWriteStrategy
    {
        byte Select(IScanlineBuffer scanline, IScanlineBuffer priorScanline);
    }
}
