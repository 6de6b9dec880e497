/*
 * Turns the compressed data of an IDAT chunk into scanline output. Bytes flow from the chunk
 * stream into the inflater, from the inflater into the scanline reader, and from the scanline
 * reader into the caller's buffer. Each stage is refilled only when it reports needing input, so
 * the inflater and scanline reader keep their partial state between Read calls.
 */
using System;
using ICSharpCode.SharpZipLib.Zip.Compression;

namespace Jalrarex.Media.Images.Png
{
    public class IDATChunkReader : IChunkReader
    {
        private readonly ChunkInputStream _stream;
        private readonly Inflater _inflater;
        private readonly ScanlineReader _scanlineReader;

        private readonly byte[] _inputBuffer = new byte[4096];
        private readonly byte[] _scanlineInputBuffer = new byte[4096];

        public IDATChunkReader(ChunkInputStream stream, Inflater inflater, ScanlineReader scanlineReader)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");
            if (inflater == null)
                throw new ArgumentNullException("inflater");
            if (scanlineReader == null)
                throw new ArgumentNullException("scanlineReader");
            // Only a stream over an IDAT chunk is accepted.
            if (stream.ChunkName != ChunkName)
                throw new ArgumentException("Invalid chunk name: " + stream.ChunkName);

            _stream = stream;
            _inflater = inflater;
            _scanlineReader = scanlineReader;
        }

        #region IChunkReader members

        public string ChunkName { get { return "IDAT"; } }

        public int Read(byte[] buffer, int offset, int count)
        {
            int length = 0;
            int total = 0;

            // Loops until count bytes are delivered; the breaks end it early, so the total
            // returned may be less than count, or 0.
            while (total < count)
            {
                if (_scanlineReader.IsNeedingInput)
                {
                    // read bytes from inflater, get more bytes as necessary
                    if (_inflater.IsNeedingInput)
                    {
                        length = _stream.Read(_inputBuffer, 0, _inputBuffer.Length);
                        // The chunk's data is exhausted; whatever was gathered so far is returned.
                        if (length <= 0)
                            break;

                        _inflater.SetInput(_inputBuffer, 0, length);
                    }

                    // read bytes from inflater into scanline
                    length = _inflater.Inflate(_scanlineInputBuffer, 0, _scanlineInputBuffer.Length);
                    // The inflater produced nothing from what it holds, which also ends this call
                    // with the bytes gathered so far.
                    if (length <= 0)
                        break;

                    _scanlineReader.SetInput(_scanlineInputBuffer, 0, length);
                }

                // read scanline buffers as available
                length = _scanlineReader.Read(buffer, offset + total, count - total);
                total += length;
            }

            return total;
        }

        #endregion
    }
}
