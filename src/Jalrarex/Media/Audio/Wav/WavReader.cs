/*
 * Decodes integer PCM WAV data from a stream into floats of roughly -1 to 1, interleaved by
 * channel as stored. The first Read parses the RIFF header (format chunk, optional fact chunk,
 * data chunk header) and keeps the sample width, peak value and data byte count; later calls
 * continue from where the stream stands. Each call fills the caller's array through a 4096-byte
 * scratch buffer, stopping at the requested count, at the end of the data chunk, or when the
 * stream returns nothing. Header is only set after the first Read.
 */
using System;
using System.IO;

using Utility = Jalrarex.Utility;

namespace Jalrarex.Media.Audio.Wav {

public class WavReader {

private Utility.EndianBitConverter _bitConverter = WavUtility.BitConverter;
private Stream _stream;
/// <summary>
/// Scratch buffer shared by header parsing and sample reads; its size caps one stream read, e.g.
/// 2048 samples for 16-bit data.
/// </summary>
private byte[] _buffer = new byte[4096];
private WavHeader? _header;
private bool _isFirstPass = true;
private ushort _bytesPerSample;
/// <summary>
/// Largest positive sample value for the bit depth, used both to spot negative values and to scale
/// to float.
/// </summary>
private int _maxValue;
/// <summary>
/// Counts down as bytes are read, so reading stops at the end of the data chunk even if the stream
/// holds more bytes after it.
/// </summary>
private uint _dataBytesLeft;

public WavReader(Stream stream) {
	
	if (stream == null)
		throw new ArgumentNullException("stream");
	
	this._stream = stream;
}

public WavHeader? Header => this._header;

private static ushort ReadUInt16(Stream stream, byte[] buffer, Utility.EndianBitConverter bitConverter) {

	const int size = 2;
	var readed = stream.Read(buffer, 0, size);

	// A short read counts as a truncated header; partial reads are not retried.
	if (readed < size)
		throw new InvalidOperationException();

	return bitConverter.ToUInt16(buffer, 0);
}

private static uint ReadUInt32(Stream stream, byte[] buffer, Utility.EndianBitConverter bitConverter) {
	
	const int size = 4;
	var readed = stream.Read(buffer, 0, size);

	if (readed < size)
		throw new InvalidOperationException();

	return bitConverter.ToUInt32(buffer, 0);
}

/// <summary>
/// Reads fields in file order through the shared little-endian converter and checks each tag
/// against WavUtility's constants. The stream must start at the beginning of the file and must
/// support seeking when the format or fact chunk is longer than the fields read.
/// </summary>
private static WavHeader ReadHeader(Stream stream, byte[] buffer, Utility.EndianBitConverter bitConverter) {

	var header = new WavHeader();
	var offset = 0u;

	header.chunk.chunkId = ReadUInt32(stream, buffer, bitConverter);
	offset += 4;

	if (header.chunk.chunkId != WavUtility.ChunkId)
		throw new InvalidOperationException("Invalid chunkId: " + header.chunk.chunkId);

	header.chunk.chunkSize = ReadUInt32(stream, buffer, bitConverter);
	offset += 4;

	header.chunk.format = ReadUInt32(stream, buffer, bitConverter);
	offset += 4;

	if (header.chunk.format != WavUtility.Format)
		throw new InvalidOperationException("Invalid format: " + header.chunk.format);
	
	header.format.subchunkId = ReadUInt32(stream, buffer, bitConverter);
	offset += 4;
	
	if (header.format.subchunkId != WavUtility.FormatSubchunkId)
		throw new InvalidOperationException("Invalid format subchunkId: " + header.format.subchunkId);
	
	header.format.subchunkSize = ReadUInt32(stream, buffer, bitConverter);
	offset += 4;
	
	header.format.audioFormat = ReadUInt16(stream, buffer, bitConverter);
	offset += 2;
	
	if (header.format.audioFormat != WavUtility.PcmAudioFormat && header.format.audioFormat != WavUtility.ExtensableAudioFormat)
		throw new InvalidOperationException($"Unsupporter audio format: {header.format.audioFormat}");
	
	header.format.numChannels = ReadUInt16(stream, buffer, bitConverter);
	offset += 2;
	
	header.format.sampleRate = ReadUInt32(stream, buffer, bitConverter);
	offset += 4;
	
	header.format.byteRate = ReadUInt32(stream, buffer, bitConverter);
	offset += 4;
	
	header.format.blockAlign = ReadUInt16(stream, buffer, bitConverter);
	offset += 2;
	
	header.format.bitsPerSample = ReadUInt16(stream, buffer, bitConverter);
	offset += 2;

	// The format fields read so far take 16 bytes; longer format chunks are skipped past, e.g. a
	// 40-byte chunk skips 24 bytes.
	var seek = header.format.subchunkSize - 16;

	if (seek > 0) {
		stream.Seek(seek, SeekOrigin.Current);
		offset += (uint)seek;
	}

	var subchunkId = ReadUInt32(stream, buffer, bitConverter);
	offset += 4;

	// Only a fact chunk is accepted between the format and data chunks; its sample length is kept
	// and bytes beyond its first 4 are skipped. Any other tag here ends in the exception below.
	if (subchunkId == WavUtility.FactSubchunkId) {
		header.fact.subchunkId = subchunkId;
		header.fact.subchunkSize = ReadUInt32(stream, buffer, bitConverter);
		offset += 4;
		
		header.fact.sampleLength = ReadUInt32(stream, buffer, bitConverter);
		offset += 4;
		
		seek = header.fact.subchunkSize - 4;

		if (seek > 0) {
			stream.Seek(seek, SeekOrigin.Current);
			offset += (uint)seek;
		}

		subchunkId = ReadUInt32(stream, buffer, bitConverter);
		offset += 4;
	}
	
	if (subchunkId != WavUtility.DataSubchunkId)
		throw new InvalidOperationException("Invalid data subchunkId: " + subchunkId);
	
	header.data.subchunkId = subchunkId;
	
	// The stream is left at the first sample byte.
	header.data.subchunkSize = ReadUInt32(stream, buffer, bitConverter);
	offset += 4;

	return header;
}

public int Read(float[] samples, int offset, int count) {

	// The header is parsed lazily, so the stream is not touched until the first Read.
	if (this._isFirstPass) {
		this._header = ReadHeader(_stream, _buffer, _bitConverter);	
		var header = this._header.Value;

		var bitsPerSample = header.format.bitsPerSample;

		this._bytesPerSample = WavUtility.BytesPerSample(bitsPerSample);
		// Peak value: 16 bits gives floor(65536 / 2) - 1 = 32767, 8 bits gives 127, 24 bits gives
		// 8388607.
		this._maxValue = (int)(Math.Floor(Math.Pow(2d, bitsPerSample) / 2d) - 1);
		this._dataBytesLeft = header.data.subchunkSize;

		this._isFirstPass = false;
	}

	if (!this._header.HasValue)
		throw new InvalidOperationException("The headers were not readed");
	
	var arrayLength = this._buffer.Length / this._bytesPerSample;
	var readedCount = 0;

	while (readedCount < count) {

		// Takes the smallest of samples still wanted, samples that fit the scratch buffer and
		// samples left in the data chunk. Example at 16 bits: 1000 wanted, 2048 fit, 600 bytes
		// left gives 300 samples. With no data bytes left the request is zero bytes, the stream
		// returns 0 and the loop ends.
		var countToRead = (int)Math.Min(Math.Min(count - readedCount, arrayLength), this._dataBytesLeft / this._bytesPerSample);
		var readed = this._stream.Read(this._buffer, 0, countToRead * this._bytesPerSample);

		if (readed <= 0)
			break;
		this._dataBytesLeft -= (uint)readed;
		
		// A stream may return fewer bytes than asked; a count that splits a sample throws instead
		// of carrying the partial bytes to the next read.
		if ((readed % this._bytesPerSample) != 0)
			throw new InvalidOperationException($"Readed bytes ({readed}) are not multiples of {this._bytesPerSample}");
		
		var readedSamples = readed / this._bytesPerSample;

		for (var i = 0; i < readedSamples; i++) {

			var value = 0;

			// Assembles the little-endian sample into the low bytes of an int.
			for (var j = 0; j < this._bytesPerSample; j++)
				value |= (this._buffer[i * this._bytesPerSample + j] << (j * 8));
			
			// 8-bit samples are unsigned with 128 as silence, so subtracting 128 centres them.
			// Wider samples are signed: a value above the peak has its top bit set, and OR-ing
			// with ~maxValue sign-extends it, e.g. 16-bit 0xFFFF becomes -1 and 0x8000 becomes
			// -32768.
			if (this._bytesPerSample == 1)
				value -= 128;
			else if (value > this._maxValue)
				value |= ~this._maxValue;
			
			// Dividing by the peak maps to about -1..1; the most negative value lands slightly
			// below -1, e.g. -32768 / 32767.
			samples[offset + readedCount + i] = (float)value / this._maxValue;
		}

		readedCount += readedSamples;
	}
	
	return readedCount;
}

}

}
