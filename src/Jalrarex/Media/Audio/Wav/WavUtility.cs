/*
 * Bridges Unity AudioClips and WAV streams. Holds the little-endian tag constants and header
 * helpers shared with WavReader, builds PCM headers from a clip, and runs reading and writing as
 * coroutines on the current CoroutineHost. Each coroutine hands one chunk at a time to a threaded
 * operation, yields every frame until it finishes, then touches the AudioClip on the coroutine
 * side, reports progress and checks for abort between chunks. Errors and aborts end the operation
 * through the handle's Error, success through Complete.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Diagnostics;
using UnityEngine;

using Debug = UnityEngine.Debug;
using Utility = Jalrarex.Utility;
using Async = Jalrarex.Async;
using Unity = Jalrarex.Unity;


namespace Jalrarex.Media.Audio.Wav {

public static class WavUtility {

public static readonly Utility.EndianBitConverter BitConverter = new Utility.LittleEndianBitConverter();
public static readonly Encoding HeaderEncoding = Encoding.ASCII;

public const ushort HeaderSize = 44;
public const ushort PcmAudioFormat = 1;
public const ushort ExtensableAudioFormat = 65534;

/// <summary>
/// Each four-character ASCII tag is packed into a uint the way a little-endian file stores it, so a
/// header field read with the same converter compares equal directly.
/// </summary>
public static readonly uint ChunkId = BitConverter.ToUInt32(HeaderEncoding.GetBytes("RIFF"), 0);
public static readonly uint Format = BitConverter.ToUInt32(HeaderEncoding.GetBytes("WAVE"), 0);
public static readonly uint FormatSubchunkId = BitConverter.ToUInt32(HeaderEncoding.GetBytes("fmt "), 0);
public static readonly uint FactSubchunkId = BitConverter.ToUInt32(HeaderEncoding.GetBytes("fact"), 0);
public static readonly uint DataSubchunkId = BitConverter.ToUInt32(HeaderEncoding.GetBytes("data"), 0);

/// <summary>
/// Names a format code for display; codes other than the five listed throw.
/// </summary>
public static string FormatCode(ushort code) {

	switch (code) { 
		case PcmAudioFormat: return "PCM"; 
		case 2: return "ADPCM"; 
		case 3: return "IEEE"; 
		case 7: return "μ-law"; 
		case ExtensableAudioFormat: return "WaveFormatExtensable"; 
		default: throw new ArgumentException("Unknown wav code format: " + code); 
	} 
}

/// <summary>
/// 16 gives 2 and 24 gives 3; 12 throws, since only whole-byte widths are handled.
/// </summary>
public static ushort BytesPerSample(ushort bitsPerSample) {

	if (bitsPerSample % 8 != 0)
		throw new ArgumentException($"bitsPerSample must be a multiple of 8: {bitsPerSample}");
	
	return Convert.ToUInt16(bitsPerSample / 8);
}

public static uint GetWavDataSize(this AudioClip audioClip, ushort bitsPerSample) {

	var bytesPerSample = BytesPerSample(bitsPerSample);

	// samples counts frames per channel, so channels multiply in: 44100 stereo frames at 16 bits
	// give 44100 * 2 * 2 = 176400 bytes.
	return Convert.ToUInt32(audioClip.samples * audioClip.channels * bytesPerSample);
}

/// <summary>
/// Builds a PCM header: chunkSize is the data size plus 44 minus the 8 bytes of the RIFF tag and
/// size field, and byteRate and blockAlign follow from rate, channels and sample width, e.g. 44100
/// Hz stereo 16-bit gives byteRate 176400 and blockAlign 4.
/// </summary>
public static WavHeader GetWavHeader(this AudioClip audioClip, ushort bitsPerSample) {

	var bytesPerSample = BytesPerSample(bitsPerSample);

	var wavSize = audioClip.GetWavDataSize(bitsPerSample) + HeaderSize;

	var header = new WavHeader(); {

		header.chunk.chunkId = ChunkId;
		header.chunk.chunkSize = wavSize - 8;
		header.chunk.format = Format;
		header.format.subchunkId = FormatSubchunkId;
		header.format.subchunkSize = 16;
		header.format.audioFormat = PcmAudioFormat;
		header.format.numChannels = Convert.ToUInt16(audioClip.channels);
		header.format.sampleRate = Convert.ToUInt32(audioClip.frequency);
		header.format.byteRate = header.format.sampleRate * header.format.numChannels * bytesPerSample;
		header.format.blockAlign = Convert.ToUInt16(header.format.numChannels * bytesPerSample);
		header.format.bitsPerSample = bitsPerSample;
		header.fact.subchunkId = FactSubchunkId;
		header.fact.subchunkSize = 4;
		header.fact.sampleLength = Convert.ToUInt32(audioClip.samples);
		header.data.subchunkId = DataSubchunkId;
		header.data.subchunkSize = Convert.ToUInt32(audioClip.samples * audioClip.channels * bytesPerSample);
	}

	return header;
}

/// <summary>
/// Runs on the worker thread: reads one chunk, then turns a pending abort into AbortedException
/// before reporting the count, so an aborted read delivers no result.
/// </summary>
private static void ReadSamples(WavReader reader, float[] buffer, int offset, int count, Async.IResultAsyncOperationHandle<int> handle) {

	var readed = reader.Read(buffer, offset, count);

	if (handle.IsAbortRequired)
		throw new Async.AbortedException();

	handle.Complete(readed);
}

private const float ProgressNotifyThreshold = 0.0001f;

private static IEnumerator ReadAudioClip(Stream stream, string name, Async.IResultAsyncOperationHandle<AudioClip> handle) {

	// The first step of the coroutine does no reading; work starts on the following frame.
	yield return null;

	Exception errorException = null;
	AudioClip audioClip = null;
	var reader = new WavReader(stream);
	var buffer = new float[4096 * 2];
	var progress = 0f;
	var totalReaded = 0;


// Stopwatches time the whole loop and its stages for the log lines written after completion.
Stopwatch stopwatchMainWhile = new Stopwatch();
Stopwatch stopwatch0 = new Stopwatch();
Stopwatch stopwatch1 = new Stopwatch();
Stopwatch stopwatch2 = new Stopwatch();
Stopwatch stopwatch3 = new Stopwatch();
stopwatchMainWhile.Start();

	while (errorException == null) {

stopwatch0.Start();
		// The worker fills the shared buffer; the coroutine does not touch the buffer or the
		// reader again until the operation completes.
		var readAsyncOperation = Async.AsyncOperation.ExecuteThreaded<int>(__handle => ReadSamples(reader, buffer, 0, buffer.Length, __handle), null, null);
		var pendingAbort = false;
stopwatch0.Stop();
stopwatch1.Start();
		while (!readAsyncOperation.IsCompleted) {
			// An abort request is passed to the worker once; the loop still waits for the worker
			// to finish.
			if (handle.IsAbortRequired && !pendingAbort) {
				pendingAbort = true;
				readAsyncOperation.Abort();
			}

			yield return null;
		}
		
		errorException = readAsyncOperation.ErrorException;

		// Skips to the loop condition, which now ends the loop because errorException is set.
		if (errorException != null)
			continue;
stopwatch1.Stop();
stopwatch2.Start();

		// The header exists only after the first worker read, so the clip is created here rather
		// than before the loop.
		var header = reader.Header.Value;
		var bytesPerSample = WavUtility.BytesPerSample(header.format.bitsPerSample);
		var dataLength = header.data.subchunkSize / bytesPerSample;

		if (audioClip == null) {
			// dataLength counts samples over all channels; dividing by channels gives frames, e.g.
			// 88200 stereo samples make a 44100-frame, non-streamed clip.
			var clipSamples = (int)(dataLength / header.format.numChannels);
			audioClip = AudioClip.Create(name, clipSamples, (int)header.format.numChannels, (int)header.format.sampleRate, false);
		}

		var readed = readAsyncOperation.Result;
		// Zero samples means the data chunk or stream is exhausted, which ends the loop without
		// error.
		if (readed <= 0)
			break;
stopwatch2.Stop();
stopwatch3.Start();

		// A short final chunk shrinks the buffer so SetData writes only the samples actually read.
		if (readed < buffer.Length) Array.Resize(ref buffer, readed);
		// The offset is in frames: totalReaded counts interleaved samples, so after 8192 stereo
		// samples the next chunk starts at frame 4096.
		if (!audioClip.SetData(buffer, totalReaded / header.format.numChannels))
			throw new InvalidOperationException();
		totalReaded += readed;

		// Progress is samples read over samples in the data chunk, reported only when it moves by
		// more than 0.0001 to limit notifications.
		var actualProgress = totalReaded / (float)dataLength;

		if (Mathf.Abs(actualProgress - progress) > ProgressNotifyThreshold) {
			progress = actualProgress;
			handle.Progress(progress);
		}

		// Checked after each chunk, so an abort requested while the clip was being filled stops
		// before the next read.
		if (handle.IsAbortRequired)
			errorException = new Async.AbortedException();

stopwatch3.Stop();
	}
stopwatchMainWhile.Stop();

	if (errorException != null) {

		// A partly filled clip is destroyed rather than handed out on error or abort.
		if (audioClip != null) {
			UnityEngine.Object.Destroy(audioClip);
			audioClip = null;
		}

		handle.Error(errorException);
		yield break;
	}

Stopwatch stopwatchHandle = new Stopwatch();
stopwatchHandle.Start();
	handle.Complete(audioClip);
stopwatchHandle.Stop();

// Writes the elapsed time of the whole loop, each timed stage and the final Complete call to the
// Unity console.
TimeSpan ts = stopwatchMainWhile.Elapsed;
string elapsedTime = string.Format("{0:00}:{1:00}:{2:00}.{3:00}", ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds / 10);
Debug.Log("<color=red>Stopwatch Main Time : </color>" + elapsedTime);
ts = stopwatch0.Elapsed;
elapsedTime = string.Format("{0:00}:{1:00}:{2:00}.{3:00}", ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds / 10);
Debug.Log("<color=red>Stopwatch0 Time : </color>" + elapsedTime);
ts = stopwatch1.Elapsed;
elapsedTime = string.Format("{0:00}:{1:00}:{2:00}.{3:00}", ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds / 10);
Debug.Log("<color=red>Stopwatch1 Time : </color>" + elapsedTime);
ts = stopwatch2.Elapsed;
elapsedTime = string.Format("{0:00}:{1:00}:{2:00}.{3:00}", ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds / 10);
Debug.Log("<color=red>Stopwatch2 Time : </color>" + elapsedTime);
ts = stopwatch3.Elapsed;
elapsedTime = string.Format("{0:00}:{1:00}:{2:00}.{3:00}", ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds / 10);
Debug.Log("<color=red>Stopwatch3 Time : </color>" + elapsedTime);
ts = stopwatchHandle.Elapsed;
elapsedTime = string.Format("{0:00}:{1:00}:{2:00}.{3:00}", ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds / 10);
Debug.Log("<color=red>stopwatchHandle Time : </color>" + elapsedTime);

}

/// <summary>
/// Needs a current CoroutineHost and throws without one; the stream is read from its current
/// position and is not disposed here.
/// </summary>
public static Async.IResultAsyncOperation<AudioClip> ReadWavAsync(Stream stream, string name = "wav", object asyncState = null) {

	if (stream == null)
		throw new ArgumentNullException("stream");

	var coroutineHost = Unity.CoroutineHost.Current;

	if (coroutineHost == null)
		throw new InvalidOperationException();

	return coroutineHost.ExecuteAsync<AudioClip>(
		handle => ReadAudioClip(stream, name, handle),
		asyncState
	);
}

/// <summary>
/// Worker-side counterpart of ReadSamples: writes one chunk, then turns a pending abort into
/// AbortedException before completing.
/// </summary>
private static void WriteSamples(WavWriter writer, float[] buffer, int offset, int count, Async.IAsyncOperationHandle handle) {

	writer.WriteSamples(buffer, offset, count);

	if (handle.IsAbortRequired)
		throw new Async.AbortedException();

	handle.Complete();
}

private static IEnumerator WriteAudioClip(AudioClip audioClip, Stream stream, ushort bitsPerSample, Async.IAsyncOperationHandle handle) {

	yield return null;

	Exception errorException = null;
	var header = audioClip.GetWavHeader(bitsPerSample);
	var writer = new WavWriter(stream, header);
	var channels = audioClip.channels;
	// Total interleaved samples; chunks are at most 4096 floats, so 10000 stereo samples are
	// written as 4096, 4096 and then 1808.
	var samples = audioClip.samples * channels;
	var buffer = new float[4096];
	var progress = 0f;
	var writenSamples = 0;

	while (writenSamples < samples && errorException == null) {

		var samplesToWrite = Math.Min(buffer.Length, samples - writenSamples);

		// Clip data is fetched on the coroutine side, starting at frame writenSamples / channels;
		// only the writing runs in the threaded work.
		if (!audioClip.GetData(buffer, writenSamples / channels)) {
			errorException = new InvalidOperationException();
			continue;
		}

		var writeAsyncOperation = Async.AsyncOperation.ExecuteThreaded(new Async.AsyncOperationWork(__handle => WriteSamples(writer, buffer, 0, samplesToWrite, __handle)), null, null);
		var pendingAbort = false;
		
		while (!writeAsyncOperation.IsCompleted) {
			if (handle.IsAbortRequired && !pendingAbort) {
				pendingAbort = true;
				writeAsyncOperation.Abort();
			}
		
			yield return null;
		}
		
		errorException = writeAsyncOperation.ErrorException;

		if (errorException != null)
			continue;

		// The count advances only after a successful write, so progress never counts a failed
		// chunk.
		writenSamples += samplesToWrite;

		var actualProgress = (float)writenSamples / samples;

		if (Mathf.Abs(actualProgress - progress) > ProgressNotifyThreshold) {
			progress = actualProgress;
			handle.Progress(progress);
		}

		if (handle.IsAbortRequired)
			errorException = new Async.AbortedException();
	}

	if (errorException != null) {
		handle.Error(errorException);
		yield break;
	}

	handle.Complete();
}

/// <summary>
/// Defaults to 16 bits; a width that is not a multiple of 8 fails inside the coroutine when the
/// header is built, not in this call. The stream is not disposed here.
/// </summary>
public static Async.IAsyncOperation WriteWavAsync(AudioClip audioClip, Stream stream, ushort bitsPerSample = 16, object asyncState = null) {

	if (audioClip == null)
		throw new ArgumentNullException("audioClip");

	if (stream == null)
		throw new ArgumentNullException("stream");

	var coroutineHost = Unity.CoroutineHost.Current;

	if (coroutineHost == null)
		throw new InvalidOperationException();

	return coroutineHost.ExecuteAsync(
		new Unity.AsyncOperationRoutine(handle => WriteAudioClip(audioClip, stream, bitsPerSample, handle)),
		asyncState
	);
}

}

}
