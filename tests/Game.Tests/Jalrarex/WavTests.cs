using System;
using System.IO;
using System.Linq;
using System.Text;
using Jalrarex.Media.Audio.Wav;
using UnityEngine;
using Xunit;

namespace Game.Tests.Jalrarex
{
    public class WavTests
    {
        [Fact]
        public void WavWriterThenWavReaderGiveTheSameSamplesAndStopAtTheDataChunk()
        {
            using var temp = new TempFolder();
            var samples = Enumerable.Range(0, 2 * 3000).Select(i => (float)Math.Sin(i * 0.01)).ToArray();
            var header = AudioClip.Create("clip", 3000, 2, 22050, false).GetWavHeader(16);
            header.chunk.chunkSize += 12; // the LIST chunk below
            using (var stream = File.Create(temp.File("a.wav")))
            {
                var writer = new WavWriter(stream, header);
                writer.WriteSamples(samples, 0, 1000);
                writer.WriteSamples(samples, 1000, samples.Length - 1000);
                stream.Write(Encoding.ASCII.GetBytes("LIST"));
                stream.Write(BitConverter.GetBytes(4));
                stream.Write(Encoding.ASCII.GetBytes("INFO"));
            }

            var read = new float[samples.Length + 100];
            using (var stream = File.OpenRead(temp.File("a.wav")))
            {
                var reader = new WavReader(stream);
                Assert.Equal(samples.Length, reader.Read(read, 0, read.Length));
                Assert.Equal(2, reader.Header.Value.format.numChannels);
                Assert.Equal(22050u, reader.Header.Value.format.sampleRate);
            }
            for (int i = 0; i < samples.Length; i++)
                Assert.InRange(read[i] - samples[i], -1f / 32767, 1f / 32767);
        }
    }
}
