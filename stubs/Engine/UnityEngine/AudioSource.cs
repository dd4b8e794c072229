// Stand-in for UnityEngine's AudioSource, AudioListener and FFTWindow (the engine is not available
// here): there is no sound device; a source plays in frame time (time advances by deltaTime * pitch,
// stops at the end unless it loops), and the output and spectrum data are computed from the samples
// at the playing position.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum FFTWindow { Rectangular, Triangle, Hamming, Hanning, Blackman, BlackmanHarris }

    public sealed class AudioSource : Behaviour
    {
        private sealed class OneShot
        {
            public AudioClip Clip;
            public float VolumeScale;
            public double Position;
        }

        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private float m_Pitch = 1f;
        [SerializeField] private bool m_Loop;
        [SerializeField] private bool m_Mute;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private float m_PanStereo;
        [SerializeField] private float m_SpatialBlend;
        private readonly List<OneShot> oneShots = new List<OneShot>();
        private double position;
        private bool playing;
        private bool paused;

        private AudioSource()
        {
            Host.FramePlayers.Add(this);
        }

        /// <summary>Host: every clip given to PlayOneShot, oldest first.</summary>
        public List<AudioClip> PlayedOneShots { get; } = new List<AudioClip>();

        /// <summary>Setting another clip stops the source.</summary>
        public AudioClip clip
        {
            get => m_Clip;
            set
            {
                if (!ReferenceEquals(m_Clip, value))
                {
                    playing = false;
                    paused = false;
                    position = 0;
                }
                m_Clip = value;
            }
        }

        public float volume
        {
            get => m_Volume;
            set => m_Volume = Mathf.Clamp01(value);
        }

        public float pitch
        {
            get => m_Pitch;
            set => m_Pitch = Mathf.Clamp(value, -3f, 3f);
        }

        public bool loop
        {
            get => m_Loop;
            set => m_Loop = value;
        }

        public bool mute
        {
            get => m_Mute;
            set => m_Mute = value;
        }

        public bool playOnAwake
        {
            get => m_PlayOnAwake;
            set => m_PlayOnAwake = value;
        }

        public float panStereo
        {
            get => m_PanStereo;
            set => m_PanStereo = Mathf.Clamp(value, -1f, 1f);
        }

        public float spatialBlend
        {
            get => m_SpatialBlend;
            set => m_SpatialBlend = Mathf.Clamp01(value);
        }

        /// <summary>The playing position in seconds; kept while paused and at the end of a clip that has played out.</summary>
        public float time
        {
            get => (float)position;
            set
            {
                if (m_Clip != null)
                {
                    position = Math.Clamp(value, 0f, m_Clip.length);
                }
            }
        }

        /// <summary>True while the clip or a one-shot plays and the source is not paused.</summary>
        public bool isPlaying => !paused && (playing || oneShots.Count > 0);

        /// <summary>Plays the clip: resumes when paused, restarts when playing, else starts at time (at 0 after the end).</summary>
        public void Play()
        {
            if (!CanPlay() || m_Clip == null)
            {
                return;
            }
            if (paused)
            {
                paused = false;
                if (playing)
                {
                    return;
                }
            }
            if (playing || position >= m_Clip.length)
            {
                position = 0;
            }
            playing = true;
        }

        public void Pause()
        {
            if (playing || oneShots.Count > 0)
            {
                paused = true;
            }
        }

        public void UnPause() => paused = false;

        public void Stop()
        {
            playing = false;
            paused = false;
            position = 0;
            oneShots.Clear();
        }

        /// <summary>Plays a clip over whatever plays, at volume * volumeScale, until it ends.</summary>
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip == null)
            {
                Debug.LogWarning("PlayOneShot was called with a null AudioClip.");
                return;
            }
            if (!CanPlay())
            {
                return;
            }
            PlayedOneShots.Add(clip);
            oneShots.Add(new OneShot { Clip = clip, VolumeScale = volumeScale });
        }

        /// <summary>The last samples.Length output samples of a channel, newest last.</summary>
        public void GetOutputData(float[] samples, int channel)
        {
            Array.Clear(samples, 0, samples.Length);
            AddOutput(samples, channel);
        }

        /// <summary>The spectrum of the output (samples.Length bands up to half the output rate).</summary>
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            if (!AudioAnalysis.CheckSpectrumLength(samples))
            {
                return;
            }
            var output = new float[samples.Length * 2];
            AddOutput(output, channel);
            AudioAnalysis.Spectrum(output, samples, window);
        }

        private bool CanPlay()
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return false;
            }
            return true;
        }

        /// <summary>Adds this source's output to the buffer; buffer[^1] is the sample playing now.</summary>
        internal void AddOutput(float[] buffer, int channel)
        {
            if (!isActiveAndEnabled || paused || m_Mute)
            {
                return;
            }
            // panStereo and spatialBlend are stored but not applied in this stub, so a channel
            // just gets that channel's samples (or the one channel of a mono clip) times the
            // volumes; Unity pans and spatializes a source's output.
            bool clipPlays = playing && m_Clip != null;
            int n = buffer.Length;
            for (int k = 0; k < n; k++)
            {
                // Each step back is one output sample at the fixed 48000 Hz rate, times pitch,
                // whereas Unity reads output at the audio system's own output rate; with pitch 1
                // and a 1024-sample buffer, buffer[0] lies 1023 / 48000, about 0.021 seconds,
                // before the current position.
                double back = (n - 1 - k) * (double)m_Pitch / AudioAnalysis.OutputSampleRate;
                float sum = 0f;
                if (clipPlays)
                {
                    sum += SampleAt(m_Clip, position - back, m_Loop, channel);
                }
                foreach (OneShot shot in oneShots)
                {
                    if (shot.Clip != null)
                    {
                        sum += SampleAt(shot.Clip, shot.Position - back, false, channel) * shot.VolumeScale;
                    }
                }
                buffer[k] += sum * m_Volume;
            }
        }

        private static float SampleAt(AudioClip c, double t, bool loop, int channel)
        {
            if (loop && c.length > 0f)
            {
                t %= c.length;
                if (t < 0)
                {
                    t += c.length;
                }
            }
            return c.Sample((int)Math.Floor(t * c.frequency), channel);
        }

        /// <summary>Plays on activation when playOnAwake.</summary>
        internal override void OnEngineEnable()
        {
            if (m_PlayOnAwake && m_Clip != null && !playing)
            {
                Play();
            }
        }

        /// <summary>Stops on deactivation.</summary>
        internal override void OnEngineDisable() => Stop();

        /// <summary>One frame of Time.deltaTime: advances the playing position.</summary>
        internal override void AdvanceFrame()
        {
            if (!isActiveAndEnabled || paused || AudioListener.pause)
            {
                return;
            }
            // Playback moves only by frame time here, Time.deltaTime times pitch, once per
            // AdvanceFrame call; in Unity a source plays on the audio system's own clock, whatever
            // the frame time.
            double step = Time.deltaTime * (double)m_Pitch;
            if (playing)
            {
                if (m_Clip == null)
                {
                    playing = false;
                    position = 0;
                }
                else
                {
                    double length = m_Clip.length;
                    position += step;
                    if (m_Loop && length > 0)
                    {
                        position %= length;
                        if (position < 0)
                        {
                            position += length;
                        }
                    }
                    else if (position >= length)
                    {
                        position = length;
                        playing = false;
                    }
                    else if (position < 0)
                    {
                        position = 0;
                        playing = false;
                    }
                }
            }
            foreach (OneShot shot in oneShots)
            {
                shot.Position += Math.Abs(step);
            }
            oneShots.RemoveAll(s => s.Clip == null || s.Position >= s.Clip.length);
        }
    }

    public sealed class AudioListener : Behaviour
    {
        /// <summary>Volume of everything heard (0..1).</summary>
        public static float volume { get; set; } = 1f;

        /// <summary>While true, every source stays where it is and nothing is heard.</summary>
        public static bool pause { get; set; }

        /// <summary>The mix of every playing source: the last samples.Length output samples of a channel.</summary>
        public static void GetOutputData(float[] samples, int channel) => Mix(samples, channel);

        /// <summary>The spectrum of the mix of every playing source.</summary>
        public static void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            if (!AudioAnalysis.CheckSpectrumLength(samples))
            {
                return;
            }
            var output = new float[samples.Length * 2];
            Mix(output, channel);
            AudioAnalysis.Spectrum(output, samples, window);
        }

        private static void Mix(float[] buffer, int channel)
        {
            Array.Clear(buffer, 0, buffer.Length);
            if (pause)
            {
                return;
            }
            foreach (AudioSource source in Host.FramePlayers.OfType<AudioSource>())
            {
                if (!IsNull(source))
                {
                    source.AddOutput(buffer, channel);
                }
            }
            for (int i = 0; i < buffer.Length; i++)
            {
                buffer[i] *= volume;
            }
        }

        internal static void ResetState()
        {
            volume = 1f;
            pause = false;
        }
    }

    /// <summary>The windowed FFT behind GetSpectrumData.</summary>
    internal static class AudioAnalysis
    {
        /// <summary>The rate at which sources are read for output and spectrum data.</summary>
        internal const int OutputSampleRate = 48000;

        internal static bool CheckSpectrumLength(float[] samples)
        {
            int n = samples.Length;
            if (n < 64 || n > 8192 || (n & (n - 1)) != 0)
            {
                Debug.LogError("Length of supplied array must be a power-of-two between 64 and 8192.");
                return false;
            }
            return true;
        }

        /// <summary>Magnitudes (divided by the FFT size) of the windowed signal's first spectrum.Length bins.</summary>
        internal static void Spectrum(float[] signal, float[] spectrum, FFTWindow window)
        {
            int n = signal.Length;
            var re = new double[n];
            var im = new double[n];
            for (int i = 0; i < n; i++)
            {
                re[i] = signal[i] * Window(window, i, n);
            }
            Fft(re, im);
            for (int k = 0; k < spectrum.Length; k++)
            {
                spectrum[k] = (float)(Math.Sqrt(re[k] * re[k] + im[k] * im[k]) / n);
            }
        }

        private static double Window(FFTWindow window, int i, int n)
        {
            double x = 2 * Math.PI * i / (n - 1);
            switch (window)
            {
                case FFTWindow.Triangle:
                    return 1 - Math.Abs((i - (n - 1) / 2.0) / (n / 2.0));
                case FFTWindow.Hamming:
                    return 0.54 - 0.46 * Math.Cos(x);
                case FFTWindow.Hanning:
                    return 0.5 * (1 - Math.Cos(x));
                case FFTWindow.Blackman:
                    return 0.42 - 0.5 * Math.Cos(x) + 0.08 * Math.Cos(2 * x);
                case FFTWindow.BlackmanHarris:
                    return 0.35875 - 0.48829 * Math.Cos(x) + 0.14128 * Math.Cos(2 * x) - 0.01168 * Math.Cos(3 * x);
                default:
                    return 1;
            }
        }

        /// <summary>In-place radix-2 FFT; the length is a power of two.</summary>
        private static void Fft(double[] re, double[] im)
        {
            int n = re.Length;
            for (int i = 1, j = 0; i < n; i++)
            {
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1)
                {
                    j ^= bit;
                }
                j ^= bit;
                if (i < j)
                {
                    (re[i], re[j]) = (re[j], re[i]);
                    (im[i], im[j]) = (im[j], im[i]);
                }
            }
            for (int len = 2; len <= n; len <<= 1)
            {
                double angle = -2 * Math.PI / len;
                double wr = Math.Cos(angle);
                double wi = Math.Sin(angle);
                for (int i = 0; i < n; i += len)
                {
                    double cr = 1;
                    double ci = 0;
                    for (int k = 0; k < len / 2; k++)
                    {
                        int a = i + k;
                        int b = a + len / 2;
                        double xr = re[b] * cr - im[b] * ci;
                        double xi = re[b] * ci + im[b] * cr;
                        re[b] = re[a] - xr;
                        im[b] = im[a] - xi;
                        re[a] += xr;
                        im[a] += xi;
                        double t = cr * wr - ci * wi;
                        ci = cr * wi + ci * wr;
                        cr = t;
                    }
                }
            }
        }
    }
}
