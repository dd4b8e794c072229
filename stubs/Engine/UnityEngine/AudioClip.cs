// Stand-in for UnityEngine.AudioClip (the engine is not available here): a clip holds real samples,
// decoded from WAV (own reader), MP3 (NLayer) or OGG Vorbis (NVorbis).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using NLayer;
using NVorbis;

namespace UnityEngine
{
    /// <summary>
    /// Only four of Unity's AudioType members are declared here, with the same numbers Unity gives
    /// them.
    /// </summary>
    public enum AudioType
    {
        UNKNOWN = 0,
        MPEG = 13,
        OGGVORBIS = 14,
        WAV = 20
    }

    public sealed class AudioClip : Object
    {
        /// <summary>Samples, channels interleaved, in -1..1.</summary>
        internal float[] data = Array.Empty<float>();

        private AudioClip()
        {
            channels = 1;
            frequency = 44100;
        }

        /// <summary>Sample frames per channel.</summary>
        public int samples => data.Length / channels;

        public int channels { get; private set; }

        public int frequency { get; private set; }

        /// <summary>Length in seconds.</summary>
        public float length => (float)samples / frequency;

        /// <summary>A silent clip of the given size.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };

        /// <summary>Decodes WAV, MP3 or OGG Vorbis data (told by its first bytes, else by the extension of
        /// the name); null when the data is none of them or cannot be decoded. The clip is named after the
        /// file name without its extension.</summary>
        public static AudioClip Decode(byte[] data, string nameOrExtension)
        {
            if (data == null || data.Length == 0)
            {
                return null;
            }
            string plain = (nameOrExtension ?? "").Split('?')[0];
            string extension = Path.GetExtension(plain).ToLowerInvariant();
            string name = plain.Length > extension.Length ? Path.GetFileNameWithoutExtension(plain) : "";
            AudioClip clip;
            try
            {
                if (StartsWith(data, 0, "RIFF") && StartsWith(data, 8, "WAVE"))
                {
                    clip = DecodeWav(data);
                }
                else if (StartsWith(data, 0, "OggS"))
                {
                    clip = DecodeOgg(data);
                }
                else if (StartsWith(data, 0, "ID3") || (data.Length > 1 && data[0] == 0xFF && (data[1] & 0xE0) == 0xE0) || extension == ".mp3")
                {
                    clip = DecodeMp3(data);
                }
                else
                {
                    clip = null;
                }
            }
            catch (Exception)
            {
                clip = null;
            }
            if (clip == null || clip.data.Length == 0)
            {
                return null;
            }
            clip.name = name;
            return clip;
        }

        /// <summary>The sample of a channel at a frame (a mono clip gives its one channel to every channel).</summary>
        internal float Sample(int frame, int channel)
        {
            if (frame < 0 || frame >= samples)
            {
                return 0f;
            }
            return data[frame * channels + Math.Min(channel, channels - 1)];
        }

        private static bool StartsWith(byte[] data, int offset, string magic)
            => data.Length >= offset + magic.Length && Encoding.ASCII.GetString(data, offset, magic.Length) == magic;

        private static AudioClip DecodeWav(byte[] d)
        {
            int format = 0, channels = 0, rate = 0, bits = 0;
            int pos = 12;
            while (pos + 8 <= d.Length)
            {
                string id = Encoding.ASCII.GetString(d, pos, 4);
                int size = BitConverter.ToInt32(d, pos + 4);
                int body = pos + 8;
                if (size < 0 || body + size > d.Length)
                {
                    size = d.Length - body;
                }
                if (id == "fmt ")
                {
                    format = BitConverter.ToUInt16(d, body);
                    channels = BitConverter.ToUInt16(d, body + 2);
                    rate = BitConverter.ToInt32(d, body + 4);
                    bits = BitConverter.ToUInt16(d, body + 14);
                    if (format == 0xFFFE && size >= 26)
                    {
                        format = BitConverter.ToUInt16(d, body + 24);
                    }
                }
                else if (id == "data")
                {
                    if (channels == 0 || rate == 0 || (format != 1 && format != 3))
                    {
                        return null;
                    }
                    int bytes = (bits + 7) / 8;
                    int count = size / bytes / channels * channels;
                    var samples = new float[count];
                    for (int i = 0, p = body; i < count; i++, p += bytes)
                    {
                        samples[i] = ReadSample(d, p, format, bits);
                    }
                    return new AudioClip { channels = channels, frequency = rate, data = samples };
                }
                pos = body + size + (size & 1);
            }
            return null;
        }

        private static float ReadSample(byte[] d, int p, int format, int bits)
        {
            if (format == 3)
            {
                return bits == 64 ? (float)BitConverter.ToDouble(d, p) : BitConverter.ToSingle(d, p);
            }
            switch (bits)
            {
                case 8:
                    return (d[p] - 128) / 128f;
                case 16:
                    return BitConverter.ToInt16(d, p) / 32768f;
                case 24:
                    return ((d[p] << 8 | d[p + 1] << 16 | d[p + 2] << 24) >> 8) / 8388608f;
                default:
                    return BitConverter.ToInt32(d, p) / 2147483648f;
            }
        }

        private static AudioClip DecodeMp3(byte[] d)
        {
            using (var mpeg = new MpegFile(new MemoryStream(d)))
            {
                var samples = new List<float>();
                var buffer = new float[8192];
                int read;
                while ((read = mpeg.ReadSamples(buffer, 0, buffer.Length)) > 0)
                {
                    samples.AddRange(new ArraySegment<float>(buffer, 0, read));
                }
                return new AudioClip { channels = mpeg.Channels, frequency = mpeg.SampleRate, data = samples.ToArray() };
            }
        }

        private static AudioClip DecodeOgg(byte[] d)
        {
            using (var vorbis = new VorbisReader(new MemoryStream(d), true))
            {
                var samples = new List<float>();
                var buffer = new float[8192];
                int read;
                while ((read = vorbis.ReadSamples(buffer, 0, buffer.Length)) > 0)
                {
                    samples.AddRange(new ArraySegment<float>(buffer, 0, read));
                }
                return new AudioClip { channels = vorbis.Channels, frequency = vorbis.SampleRate, data = samples.ToArray() };
            }
        }
    }
}
