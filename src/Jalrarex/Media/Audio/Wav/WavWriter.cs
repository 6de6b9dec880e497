/*
 * Writes PCM audio to a stream. On the first WriteSamples call it writes the stored WAV header
 * through the shared WavUtility converter and derives the byte width and full-scale integer from
 * the header's bitsPerSample. After that, every call scales float samples to integers and writes
 * them in batches of up to 4096 bytes. The header is written once, exactly as the caller filled it
 * in, and the stream is never revisited, so its size fields must already match the data that
 * follows.
 */
using System;
using System.IO;
using Jalrarex.Utility;

namespace Jalrarex.Media.Audio.Wav
{
    public class WavWriter
    {
        private readonly Stream _stream;
        /// <summary>
        /// WriteSamples throws InvalidOperationException when this holds no value.
        /// </summary>
        private WavHeader? _header;

        private readonly EndianBitConverter _bitConverter = WavUtility.BitConverter;
        private readonly byte[] _buffer = new byte[4096];
        private ushort _bytesPerSample;
        /// <summary>
        /// Cleared once the header has been written and _bytesPerSample and _maxValue computed;
        /// both stay zero until then.
        /// </summary>
        private bool _isFirstPass = true;
        private int _maxValue;

        public WavWriter(Stream stream, WavHeader header)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            _stream = stream;
            _header = header;
        }

        /// <summary>
        /// Writes the RIFF fields, then the format subchunk, then the data subchunk header, in that
        /// fixed order, and returns the sum of what each Write extension call reports.
        /// </summary>
        private static int WriteHeader(WavHeader header, Stream stream, EndianBitConverter bitConverter)
        {
            int result = 0;

            // write chunk
            result += stream.Write(bitConverter.GetBytes(header.chunk.chunkId));
            result += stream.Write(bitConverter.GetBytes(header.chunk.chunkSize));
            result += stream.Write(bitConverter.GetBytes(header.chunk.format));

            // write format
            result += stream.Write(bitConverter.GetBytes(header.format.subchunkId));
            result += stream.Write(bitConverter.GetBytes(header.format.subchunkSize));
            result += stream.Write(bitConverter.GetBytes(header.format.audioFormat));
            result += stream.Write(bitConverter.GetBytes(header.format.numChannels));
            result += stream.Write(bitConverter.GetBytes(header.format.sampleRate));
            result += stream.Write(bitConverter.GetBytes(header.format.byteRate));
            result += stream.Write(bitConverter.GetBytes(header.format.blockAlign));
            result += stream.Write(bitConverter.GetBytes(header.format.bitsPerSample));

            // write data
            result += stream.Write(bitConverter.GetBytes(header.data.subchunkId));
            result += stream.Write(bitConverter.GetBytes(header.data.subchunkSize));

            return result;
        }

        public void WriteSamples(float[] samples, int offset, int count)
        {
            if (!_header.HasValue)
                throw new InvalidOperationException();

            if (_isFirstPass)
            {
                WriteHeader(_header.Value, _stream, _bitConverter);

                ushort bitsPerSample = _header.Value.format.bitsPerSample;
                _bytesPerSample = WavUtility.BytesPerSample(bitsPerSample);
                // Largest positive value for the bit depth: 16 bits gives 65536 / 2 - 1 = 32767,
                // and 8 bits gives 127.
                _maxValue = (int)(Math.Floor(Math.Pow(2, bitsPerSample) / 2) - 1);

                _isFirstPass = false;
            }

            // Samples per batch, e.g. 4096 / 2 = 2048 for 16-bit; a count of 5000 is then written
            // as 2048, 2048 and 904.
            int maxSamples = _buffer.Length / _bytesPerSample;

            for (int i = 0; i < count;)
            {
                int chunkSize = Math.Min(count - i, maxSamples);

                for (int j = 0; j < chunkSize; j++)
                {
                    // Scaling truncates toward zero and is not clamped: 0.5 * 32767 gives 16383,
                    // and inputs beyond ±1 keep only the low bytes taken below.
                    int sample = (int)(samples[offset + i + j] * _maxValue);

                    // Least significant byte first: 16383 (0x3FFF) is stored as 0xFF, 0x3F.
                    for (int k = 0; k < _bytesPerSample; k++)
                    {
                        _buffer[j * _bytesPerSample + k] = (byte)(sample >> (k * 8));
                    }
                }

                _stream.Write(_buffer, 0, chunkSize * _bytesPerSample);
                i += chunkSize;
            }
        }
    }
}
