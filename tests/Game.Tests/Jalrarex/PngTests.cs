/*
 * Checks PngReader against two sources of 7x10 RGBA images with 8-bit channels: a file written by
 * PngWriter in odd-sized pieces, and a file assembled by hand from rows filtered with each of the
 * five PNG filter types. ReadAll reads the pixels back in 13-byte pieces. Neither piece size
 * divides the 28-byte row, so the reader and the writer must both carry partial rows across calls.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Jalrarex.Media.Images.Png;
using Jalrarex.Utility;
using Xunit;

namespace Game.Tests.Jalrarex
{
    public class PngTests
    {
        /// <summary>
        /// Each row holds 7 × 4 = 28 bytes, and the whole image holds 280 bytes.
        /// </summary>
        static readonly ImageInfo Rgba = new ImageInfo { Width = 7, Height = 10, BitDepth = 8, ColorType = ImageColorType.Color | ImageColorType.Alpha };

        static byte[] Pixels(int seed)
        {
            var bytes = new byte[Rgba.Width * Rgba.Height * 4];
            // A fixed seed gives the same random pixels on every run.
            new Random(seed).NextBytes(bytes);
            return bytes;
        }

        static byte[] ReadAll(string file)
        {
            using var stream = File.OpenRead(file);
            var reader = new PngReader(stream);
            Assert.Equal(Rgba.Width, reader.ImageInfo.Width);
            var pixels = new byte[Rgba.Width * Rgba.Height * 4];
            int total = 0, read;
            // 280 bytes read 13 at a time take 21 full reads and one read of 7 bytes; the loop
            // also stops if Read returns 0.
            while (total < pixels.Length && (read = reader.Read(pixels, total, Math.Min(13, pixels.Length - total))) > 0)
                total += read;
            Assert.Equal(pixels.Length, total);
            return pixels;
        }

        [Fact]
        public void PngWriterThenPngReaderGiveTheSamePixels()
        {
            using var temp = new TempFolder();
            var pixels = Pixels(1);
            using (var stream = File.Create(temp.File("a.png")))
            {
                var writer = new PngWriter(stream, Rgba);
                // The first write covers all of row 0 and 9 bytes of row 1; 37 × 7 = 259, so the
                // last write is 21 bytes.
                for (int offset = 0; offset < pixels.Length; offset += 37) // writes that split rows
                    writer.Write(pixels, offset, Math.Min(37, pixels.Length - offset));
            }

            Assert.Equal(pixels, ReadAll(temp.File("a.png")));
        }

        [Fact]
        public void PngReaderUndoesAllFiveFilters()
        {
            // Rows filtered by the game's own filters, types 0-4 in turn; PNG chunks written here.
            using var temp = new TempFolder();
            var pixels = Pixels(2);
            int line = Rgba.Width * 4;
            var filters = new BasicScanlineFilterSelector(Rgba);
            // In PNG, each row of IDAT data starts with its filter type byte, hence buffers one
            // byte longer than the row.
            var raw = new byte[line + 1];
            var prior = new byte[line + 1];
            var filtered = new byte[line + 1];
            var idat = new MemoryStream();
            // leaveOpen is true, so idat can still be read after disposing the ZLibStream has
            // flushed the compressed data.
            using (var zlib = new ZLibStream(idat, CompressionLevel.Optimal, true))
                for (int row = 0; row < Rgba.Height; row++)
                {
                    // The previous raw row is saved before raw is overwritten, since the Up,
                    // Average and Paeth filters need the row above; row 0 passes null.
                    Array.Copy(raw, prior, raw.Length);
                    Array.Copy(pixels, row * line, raw, 1, line);
                    // row % 5 cycles through filter types 0 to 4, so the ten rows use each type
                    // twice.
                    byte type = (byte)(row % 5);
                    var output = new ScanlineBuffer(filtered) { FilterType = type };
                    filters.Select(type).Filter(output, 0, line, new ScanlineBuffer(raw), row > 0 ? new ScanlineBuffer(prior) : null);
                    zlib.Write(filtered);
                }

            using (var png = File.Create(temp.File("f.png")))
            {
                png.Write(PngReader.SIGNATURE);
                var header = new byte[13];
                // IHDR holds a big-endian width and height, bit depth 8 and color type 6, which is
                // RGBA in PNG; the compression, filter and interlace bytes stay 0 from the new
                // array.
                Array.Copy(new BigEndianBitConverter().GetBytes((uint)Rgba.Width), 0, header, 0, 4);
                Array.Copy(new BigEndianBitConverter().GetBytes((uint)Rgba.Height), 0, header, 4, 4);
                header[8] = 8;
                header[9] = 6;
                Chunk(png, "IHDR", header);
                Chunk(png, "IDAT", idat.ToArray());
                Chunk(png, "IEND", new byte[0]);
            }

            Assert.Equal(pixels, ReadAll(temp.File("f.png")));
        }

        /// <summary>
        /// A PNG chunk is its data length, then the type and the data, then a CRC-32 of the type
        /// and the data, with both numbers big-endian.
        /// </summary>
        static void Chunk(Stream png, string name, byte[] data)
        {
            var bigEndian = new BigEndianBitConverter();
            var body = Encoding.ASCII.GetBytes(name).Concat(data).ToArray();
            var crc = new ICSharpCode.SharpZipLib.Checksum.Crc32();
            crc.Update(new ArraySegment<byte>(body));
            png.Write(bigEndian.GetBytes((uint)data.Length));
            png.Write(body);
            png.Write(bigEndian.GetBytes((uint)crc.Value));
        }
    }
}
