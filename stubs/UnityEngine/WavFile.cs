// Stand-in for the Unity engine (audio import of .wav data for Resources and WWW), written from the game's callers.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    internal static class WavFile
    {
        // PCM 8/16/24/32-bit or IEEE float 32-bit RIFF data; null when the bytes are not such a file.
        internal static AudioClip Decode(byte[] bytes, string name)
        {
            if (bytes.Length < 12 || Encoding.ASCII.GetString(bytes, 0, 4) != "RIFF" || Encoding.ASCII.GetString(bytes, 8, 4) != "WAVE") return null;
            int channels = 0, rate = 0, bits = 0, format = 0;
            int pos = 12;
            while (pos + 8 <= bytes.Length)
            {
                string id = Encoding.ASCII.GetString(bytes, pos, 4);
                int size = BitConverter.ToInt32(bytes, pos + 4);
                int body = pos + 8;
                if (id == "fmt ")
                {
                    format = BitConverter.ToUInt16(bytes, body);
                    channels = BitConverter.ToUInt16(bytes, body + 2);
                    rate = BitConverter.ToInt32(bytes, body + 4);
                    bits = BitConverter.ToUInt16(bytes, body + 14);
                }
                else if (id == "data" && channels > 0)
                {
                    int length = Math.Min(size, bytes.Length - body);
                    int width = bits / 8;
                    int count = length / width;
                    var data = new float[count - count % channels];
                    for (int i = 0; i < data.Length; i++)
                    {
                        int o = body + i * width;
                        if (format == 3 && bits == 32) data[i] = BitConverter.ToSingle(bytes, o);
                        else if (bits == 8) data[i] = (bytes[o] - 128) / 128f;
                        else if (bits == 16) data[i] = BitConverter.ToInt16(bytes, o) / 32768f;
                        else if (bits == 24) data[i] = ((bytes[o] << 8 | bytes[o + 1] << 16 | bytes[o + 2] << 24) >> 8) / 8388608f;
                        else if (bits == 32) data[i] = BitConverter.ToInt32(bytes, o) / 2147483648f;
                    }
                    AudioClip clip = AudioClip.Create(name, data.Length / channels, channels, rate, false);
                    clip.SetData(data, 0);
                    return clip;
                }
                pos = body + size + (size & 1);
            }
            return null;
        }

        // Compressed audio (MP3) cannot be decoded here: a silent clip whose length follows from the data size at
        // 128 kbit/s.
        internal static AudioClip Silent(byte[] bytes, string name)
        {
            const int rate = 44100;
            int samples = Math.Max(1, (int)(bytes.Length * 8L * rate / 128000L));
            return AudioClip.Create(name, samples, 1, rate, false);
        }
    }
}
