namespace Jalrarex.Media.Images.Png
{
    public interface IScanlineFilterSelector
    {
        IScanlineFilter Select(byte type);
    }
}
