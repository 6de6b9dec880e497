namespace Jalrarex.Media.Images.Png
{
    public interface IChunkStream
    {
        PngChunkInfo ChunkInfo { get; }

        string ChunkName { get; }
    }
}
