/*
 * Runs two WAV round trips. WavWriter and WavReader handle interleaved 16-bit stereo with a LIST
 * chunk after the data, and WavUtility writes and reads a whole AudioClip asynchronously. Both
 * allow an error of 1/32767 per sample, which is the precision of 16-bit PCM.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Jalrarex.Media.Audio.Wav;
using Jalrarex.Unity;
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
            // 6000 interleaved samples make 3000 stereo frames, all within [-1, 1].
            var samples = Enumerable.Range(0, 2 * 3000).Select(i => (float)Math.Sin(i * 0.01)).ToArray();
            var header = AudioClip.Create("clip", 3000, 2, 22050, false).GetWavHeader(16);
            // The 12 bytes are "LIST", its 4-byte size and "INFO", so the RIFF size still covers
            // the whole file.
            header.chunk.chunkSize += 12; // the LIST chunk below
            using (var stream = File.Create(temp.File("a.wav")))
            {
                var writer = new WavWriter(stream, header);
                // Writing in two calls split at sample 1000 checks that the writer continues where
                // it stopped.
                writer.WriteSamples(samples, 0, 1000);
                writer.WriteSamples(samples, 1000, samples.Length - 1000);
                stream.Write(Encoding.ASCII.GetBytes("LIST"));
                stream.Write(BitConverter.GetBytes(4));
                stream.Write(Encoding.ASCII.GetBytes("INFO"));
            }

            // The buffer is 100 samples larger than the data, so a count of exactly 6000 shows
            // that Read stops at the end of the data chunk instead of reading the LIST bytes as
            // samples.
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

        [Fact]
        public void AudioClipWrittenAndReadByWavUtilityKeepsItsSamples()
        {
            // The cache's AudioClip path: coroutines over worker threads, 8192-sample blocks.
            using var temp = new TempFolder();
            EngineHost.Reset();
            new GameObject("CoroutineHost").AddComponent<CoroutineHost>();
            // 10000 samples are more than one 8192-sample block, so they are written and read as
            // 8192 + 1808.
            var samples = Enumerable.Range(0, 2 * 5000).Select(i => (float)Math.Cos(i * 0.003)).ToArray();
            var clip = AudioClip.Create("clip", 5000, 2, 44100, false);
            clip.SetData(samples, 0);

            using (var stream = File.Create(temp.File("a.wav")))
            {
                var write = WavUtility.WriteWavAsync(clip, stream);
                // Disposing the stream is left until the write has completed, because the frames
                // must run first.
                Assert.True(EngineHost.RunUntil(() => write.IsCompleted, 1000000));
                Assert.Null(write.ErrorException);
            }
            using (var stream = File.OpenRead(temp.File("a.wav")))
            {
                var read = WavUtility.ReadWavAsync(stream);
                Assert.True(EngineHost.RunUntil(() => read.IsCompleted, 1000000));
                Assert.Null(read.ErrorException);
                var readData = new float[samples.Length];
                ((AudioClip)read.Result).GetData(readData, 0);
                for (int i = 0; i < samples.Length; i++)
                    Assert.InRange(readData[i] - samples[i], -1f / 32767, 1f / 32767);
            }
        }
    }
}
