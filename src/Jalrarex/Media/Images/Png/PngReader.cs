/*
 * Decodes a PNG stream on demand: the first chunk request checks the signature, then chunk headers
 * are read one at a time into ChunkInputStream wrappers, with a CRC32 seeded with each chunk name.
 * IHDR sets up the scanline filters, ScanlineReader and Inflater, and each IDAT chunk is wrapped
 * in an IDATChunkReader sharing those objects, so compressed data runs on across chunks. Read
 * pulls unfiltered bytes until the request is met or the chunks run out after IEND, draining
 * ancillary chunks on the way.
 */
using System;
using System.IO;
using System.Text;
using Jalrarex.Utility;
using ICSharpCode.SharpZipLib.Checksums;
using ICSharpCode.SharpZipLib.Zip.Compression;

namespace Jalrarex.Media.Images.Png
{
    public class PngReader
    {
        /// <summary>
        /// The eight bytes a PNG stream must start with; PngWriter writes the same array.
        /// </summary>
        public static readonly byte[] SIGNATURE = new byte[] {137, 80, 78, 71, 13, 10, 26, 10};

        private readonly Stream _stream;

        private readonly EndianBitConverter _bitConverter;

        private readonly IChecksum _checksum = new Crc32();

        private readonly Encoding _encoding = Encoding.ASCII;

        private readonly byte[] _buffer = new byte[4096];

        /// <summary>
        /// True until the signature has been read and checked, which happens on the first NextChunk
        /// call.
        /// </summary>
        private bool _isFirstPass = true;

        /// <summary>
        /// Set once an IEND chunk has been read to its end; from then on NextChunk returns null.
        /// </summary>
        private bool _isCompleted;

        private IImageInfo _imageInfo;

        private IScanlineFilterSelector _filters;

        private ScanlineReader _scanlineReader;

        private Inflater _inflater;

        private IDATChunkReader _idatReader;

        /// <summary>
        /// The chunk being read; a new header is read only once this one has no bytes left.
        /// </summary>
        private ChunkInputStream _currentChunkStream;

        #region Constructors

        public PngReader(Stream stream, EndianBitConverter bitConverter)
        {
            if (stream == null)
            {
                throw (new ArgumentNullException("stream"));
            }
            if (bitConverter == null)
            {
                throw (new ArgumentNullException("bitConverter"));
            }

            _stream = stream;
            _bitConverter = bitConverter;
        }

        public PngReader(Stream stream) : this(stream, new BigEndianBitConverter())
        {
        }

        #endregion

        private static bool EqualBytes(byte[] a, int aOffset, byte[] b, int bOffset, int count)
        {
            for (int i = 0; i < count; i++)
            {
                if (a[i + aOffset] != b[i + bOffset])
                {
                    return false;
                }
            }

            return true;
        }

        #region Properties

        /// <summary>
        /// Reads chunks up to IHDR on first access; this consumes the header, so a later Read does
        /// not meet it again but finds the decoder objects already built.
        /// </summary>
        public IImageInfo ImageInfo
        {
            get
            {
                if (_imageInfo == null)
                {
                    _imageInfo = ReadImageInfo();
                }

                return _imageInfo;
            }
        }

        #endregion

        private ChunkInputStream NextChunk()
        {
            if (_currentChunkStream != null)
            {
                // Если в чанке есть ещё содержимое, продолжить использовать тот же поток
                if (_currentChunkStream.Position < _currentChunkStream.Length)
                {
                    return _currentChunkStream;
                }
                else
                {
                    // Only a fully read IEND stops further headers from being read.
                    _isCompleted = _currentChunkStream.ChunkName == PngChunkName.IEND;

                    _currentChunkStream.Dispose();
                    _currentChunkStream = null;
                }
            }

            if (_isCompleted)
            {
                return null;
            }

            if (_isFirstPass)
            {
                _stream.Read(_buffer, 0, SIGNATURE.Length);

                if (!EqualBytes(_buffer, 0, SIGNATURE, 0, SIGNATURE.Length))
                {
                    throw (new PngException("Invalid signature: 0x" + BitUtility.ToHex(_buffer, 0, SIGNATURE.Length, null)));
                }

                _isFirstPass = false;
            }

            // Each header is a four-byte length followed by a four-byte name, decoded with the
            // configured converter, big-endian by default.
            if (ChunkInputStream.ReadFully(_stream, _buffer, 0, 4) != 4)
            {
                throw (new PngInvalidChunkException("Unexpected EOF: chunk length"));
            }
            var chunkLength = _bitConverter.ToUInt32(_buffer, 0);
            if (ChunkInputStream.ReadFully(_stream, _buffer, 0, 4) != 4)
            {
                throw (new PngInvalidChunkException("Unexpected EOF: chunk name"));
            }
            var chunkName = _encoding.GetString(_buffer, 0, 4);

            var chunkInfo = new PngChunkInfo(chunkName, chunkLength);
            // The CRC is restarted for each chunk and fed the name bytes, since the PNG CRC covers
            // the chunk type as well as its data.
            _checksum.Reset();
            _checksum.Update(_buffer, 0, 4);
            _currentChunkStream = new ChunkInputStream(_stream, chunkInfo, _checksum, _bitConverter);
            return _currentChunkStream;
        }

        /// <summary>
        /// Returns the stream of the first chunk named chunkName, or null if the chunks run out
        /// first.
        /// </summary>
        private ChunkInputStream ReadToChunk(string chunkName)
        {
            ChunkInputStream foundStream = null;
            ChunkInputStream chunkStream;
            while ((chunkStream = NextChunk()) != null)
            {
                PngChunkInfo chunkInfo = chunkStream.ChunkInfo;

                // Если найден нужный чанк, то выходим и возвращаем его поток
                if (chunkInfo.Name == chunkName)
                {
                    foundStream = chunkStream;

                    break;
                }
                else
                {
                    // Если чанк не нужный, но является критическим → ошибка, иначе пропускаем чанк и идём дальше
                    if (chunkInfo.IsCritical)
                    {
                        throw (new PngException("Unhandled critical chunk: " + chunkInfo.Name));
                    }
                    else
                    {
                        // Drained so that the next NextChunk call reads a fresh header instead of
                        // handing this stream back again.
                        ReadToEnd(chunkStream);
                    }
                }
            }

            return foundStream;
        }

        /// <summary>
        /// Parses IHDR and accepts only default compression, adaptive filtering and non-interlaced
        /// images, throwing PngNotSupportedException for anything else.
        /// </summary>
        private IImageInfo ReadImageInfo(ChunkInputStream chunkStream)
        {
            if (chunkStream == null)
            {
                throw (new ArgumentNullException("chunkStream"));
            }

            var chunk = new IHDRChunkReader(chunkStream, _bitConverter);
            IImageInfo imageInfo = chunk.Read();
            if (imageInfo == null)
            {
                throw (new PngInvalidChunkException(chunkStream.ChunkName));
            }

            if (imageInfo.CompressionMethod != ImageCompressionMethod.Default)
            {
                throw (new PngNotSupportedException("Unsupported compression method: " + imageInfo.CompressionMethod));
            }
            if (imageInfo.FilterMethod != ImageFilterMethod.Adaptive)
            {
                throw (new PngNotSupportedException("Unsupported filter method: " + imageInfo.FilterMethod));
            }
            if (imageInfo.InterlaceMethod != ImageInterlaceMethod.None)
            {
                throw (new PngNotSupportedException("Unsupported interlace method: " + imageInfo.InterlaceMethod));
            }

            return imageInfo;
        }

        /// <summary>
        /// Backs the ImageInfo getter; throws PngException when no IHDR is found, and builds the
        /// same decoder objects as the IHDR case in Read.
        /// </summary>
        private IImageInfo ReadImageInfo()
        {
            ChunkInputStream chunkStream = ReadToChunk(PngChunkName.IHDR);
            if (chunkStream == null)
            {
                throw (new PngException(string.Empty));
            }
            _imageInfo = ReadImageInfo(chunkStream);
            _filters = new BasicScanlineFilterSelector(_imageInfo);
            _scanlineReader = new ScanlineReader(_imageInfo, _filters);
            _inflater = new Inflater();

            return _imageInfo;
        }

        /// <summary>
        /// Reads the chunk until Read returns zero and returns how many bytes were skipped.
        /// </summary>
        private int ReadToEnd(ChunkInputStream chunkStream)
        {
            var totalReaded = 0;
            var readed = 0;
            while ((readed = chunkStream.Read(_buffer, 0, _buffer.Length)) > 0)
            {
                totalReaded += readed;
            }

            return totalReaded;
        }

        /// <summary>
        /// Fills buffer with up to count decoded bytes and returns how many; fewer than count come
        /// back only when no IDAT chunk remains, and 0 once the image data is exhausted.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            var totalReaded = 0;
            ChunkInputStream chunkStream = null;
            while (totalReaded < count)
            {
                // When the current IDAT reader yields nothing it is dropped and the chunk search
                // below runs; if its chunk still has bytes, NextChunk hands back the same stream
                // and the IDAT case wraps it again.
                if (_idatReader != null)
                {
                    int readed = _idatReader.Read(buffer, offset + totalReaded, count - totalReaded);
                    if (readed > 0)
                    {
                        totalReaded += readed;
                    }
                    else
                    {
                        _idatReader = null;
                    }
                }

                // Walks chunks until an IDAT reader exists or NextChunk returns null after IEND.
                while (_idatReader == null && (chunkStream = NextChunk()) != null)
                {
                    PngChunkInfo chunkInfo = chunkStream.ChunkInfo;

                    // Если чанк критический и при этом не IDAT, то его нужно корректно обработать, иначе ошибка
                    if (chunkInfo.IsCritical)
                    {
                        switch (chunkInfo.Name)
                        {
                            case PngChunkName.IHDR:
                                // An IHDR met here replaces the image info and rebuilds the
                                // filters, ScanlineReader and Inflater.
                                _imageInfo = ReadImageInfo(chunkStream);
                                _filters = new BasicScanlineFilterSelector(_imageInfo);
                                _scanlineReader = new ScanlineReader(_imageInfo, _filters);
                                _inflater = new Inflater();
                                break;
                            case PngChunkName.IDAT:
                                // IDAT data cannot be decoded before IHDR has given the image
                                // layout.
                                if (_imageInfo == null)
                                {
                                    throw (new PngException(string.Empty));
                                }
                                // The shared Inflater and ScanlineReader keep their state, so
                                // decoding continues where the previous IDAT chunk stopped.
                                _idatReader = new IDATChunkReader(chunkStream, _inflater, _scanlineReader);
                                break;
                            case PngChunkName.IEND:
                                // Draining IEND lets the next NextChunk call mark the reader
                                // completed and return null.
                                ReadToEnd(chunkStream);
                                break;
                            case PngChunkName.PLTE when _imageInfo != null && !_imageInfo.IsPalette():
                                // A colour image's suggested palette is not needed to unfilter
                                // its pixel bytes.
                                ReadToEnd(chunkStream);
                                break;
                            // Any other critical chunk, a PLTE for a palette image, or a PLTE
                            // before IHDR, ends reading with PngNotSupportedException.
                            default:
                                throw (new PngNotSupportedException("Unsupported critical chunk: " + chunkInfo.Name));
                        }
                    }
                    // Пропустить чанк, если он не нужен
                    else
                    {
                        ReadToEnd(chunkStream);
                    }
                }

                // No IDAT reader after the search means the chunks ran out, so the partial total
                // is returned.
                if (_idatReader == null)
                {
                    break;
                }
            }

            return totalReaded;
        }
    }
}
