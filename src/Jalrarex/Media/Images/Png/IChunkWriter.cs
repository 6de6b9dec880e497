namespace Jalrarex.Media.Images.Png
{
    public interface IChunkWriter
    {
        string ChunkName { get; }
    }
}
