namespace Jalrarex.Media.Images.Png
{
    public interface IChunkReader
    {
        string ChunkName { get; }
    }
}
