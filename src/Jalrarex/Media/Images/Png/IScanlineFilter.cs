namespace Jalrarex.Media.Images.Png
{
    public interface IScanlineFilter
    {
        byte FilterType { get; }

        int Filter(IScanlineBuffer buffer, int offset, int count, IScanlineBuffer scanline, IScanlineBuffer priorScanline);

        int Unfilter(IScanlineBuffer buffer, int offset, int count, IScanlineBuffer scanline, IScanlineBuffer priorScanline);
    }
}
