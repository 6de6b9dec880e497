namespace Jalrarex.Media.Audio.Wav {

/// <summary>
/// The RIFF/WAVE header: the RIFF chunk, the "fmt " and "fact" subchunks and the head of the
/// "data" subchunk. Values are as stored in the file (ids are the four ASCII bytes read little-endian).
/// </summary>
public struct WavHeader {

public struct RiffChunk {
	public uint chunkId;
	public uint chunkSize;
	public uint format;
}

public struct FormatSubchunk {
	public uint subchunkId;
	public uint subchunkSize;
	public ushort audioFormat;
	public ushort numChannels;
	public uint sampleRate;
	public uint byteRate;
	public ushort blockAlign;
	public ushort bitsPerSample;
}

public struct FactSubchunk {
	public uint subchunkId;
	public uint subchunkSize;
	public uint sampleLength;
}

public struct DataSubchunk {
	public uint subchunkId;
	public uint subchunkSize;
}

public RiffChunk chunk;
public FormatSubchunk format;
public FactSubchunk fact;
public DataSubchunk data;

}

}
