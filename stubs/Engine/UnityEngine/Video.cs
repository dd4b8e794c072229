// Stand-in for UnityEngine.Video's VideoPlayer and VideoClip (the engine is not available here): nothing
// is decoded; Prepare raises prepareCompleted in the next frame, and Play runs the clip's length in
// frame time and raises loopPointReached at its end.
using System;
using System.Collections.Generic;

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip, Url }

    public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }

    public enum VideoAudioOutputMode { None, AudioSource, Direct, APIOnly }

    public sealed class VideoClip : Object
    {
        /// <summary>A clip of the plain length that a video without a known length gets.</summary>
        private VideoClip() : this("", VideoPlayer.PlainLength)
        {
        }

        public VideoClip(string name, double length)
        {
            this.name = name;
            this.length = length;
        }

        /// <summary>Length in seconds.</summary>
        public double length { get; }
    }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        /// <summary>The length in seconds given to a video read from a URL (its file is not read).</summary>
        internal const double PlainLength = 5.0;

        [SerializeField] private VideoSource m_Source = VideoSource.VideoClip;
        [SerializeField] private VideoClip m_Clip;
        [SerializeField] private string m_Url = "";
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private VideoRenderMode m_RenderMode = VideoRenderMode.CameraFarPlane;
        [SerializeField] private RenderTexture m_TargetTexture;
        [SerializeField] private VideoAudioOutputMode m_AudioOutputMode = VideoAudioOutputMode.Direct;
        private bool preparing;
        private bool prepared;
        private bool playing;
        private double position;

        private VideoPlayer()
        {
            Host.FramePlayers.Add(this);
        }

        public event EventHandler prepareCompleted;

        public event EventHandler loopPointReached;

        public VideoSource source
        {
            get => m_Source;
            set
            {
                if (m_Source != value)
                {
                    Stop();
                }
                m_Source = value;
            }
        }

        public VideoClip clip
        {
            get => m_Clip;
            set
            {
                if (!ReferenceEquals(m_Clip, value))
                {
                    Stop();
                }
                m_Clip = value;
            }
        }

        public string url
        {
            get => m_Url;
            set
            {
                if (m_Url != value)
                {
                    Stop();
                }
                m_Url = value ?? "";
            }
        }

        public bool playOnAwake
        {
            get => m_PlayOnAwake;
            set => m_PlayOnAwake = value;
        }

        public VideoRenderMode renderMode
        {
            get => m_RenderMode;
            set => m_RenderMode = value;
        }

        public RenderTexture targetTexture
        {
            get => m_TargetTexture;
            set => m_TargetTexture = value;
        }

        public VideoAudioOutputMode audioOutputMode
        {
            get => m_AudioOutputMode;
            set => m_AudioOutputMode = value;
        }

        /// <summary>The video's sound is not decoded, so nothing is sent to the source.</summary>
        public void SetTargetAudioSource(ushort trackIndex, AudioSource source)
        {
        }

        public bool isPrepared => prepared;

        public bool isPlaying => playing;

        /// <summary>The playing position in seconds.</summary>
        public double time
        {
            get => position;
            set => position = Math.Max(0, Math.Min(value, length));
        }

        /// <summary>Length in seconds of what the source names: the clip's, or the plain length for a URL.</summary>
        public double length
        {
            get
            {
                if (m_Source == VideoSource.Url)
                {
                    return string.IsNullOrEmpty(m_Url) ? 0 : PlainLength;
                }
                return m_Clip != null ? m_Clip.length : 0;
            }
        }

        private bool HasContent => m_Source == VideoSource.Url ? !string.IsNullOrEmpty(m_Url) : m_Clip != null;

        /// <summary>Gets ready to play; prepareCompleted is raised in the next frame.</summary>
        public void Prepare()
        {
            if (HasContent && !prepared)
            {
                preparing = true;
            }
        }

        /// <summary>Plays (preparing first when needed) from the current time, from the start after the end; resumes after Pause.</summary>
        public void Play()
        {
            if (!isActiveAndEnabled || !HasContent)
            {
                return;
            }
            Prepare();
            if (position >= length)
            {
                position = 0;
            }
            playing = true;
        }

        public void Pause()
        {
            playing = false;
        }

        public void Stop()
        {
            playing = false;
            preparing = false;
            prepared = false;
            position = 0;
        }

        /// <summary>Plays on activation when playOnAwake.</summary>
        internal override void OnEngineEnable()
        {
            if (m_PlayOnAwake && !playing)
            {
                Play();
            }
        }

        /// <summary>Stops on deactivation.</summary>
        internal override void OnEngineDisable() => Stop();

        /// <summary>One frame of Time.deltaTime: ends preparation, advances the time.</summary>
        internal override void AdvanceFrame()
        {
            if (!isActiveAndEnabled)
            {
                return;
            }
            if (preparing)
            {
                preparing = false;
                prepared = true;
                Raise(prepareCompleted);
                return;
            }
            if (!playing || !prepared)
            {
                return;
            }
            position += Time.deltaTime;
            if (position >= length)
            {
                position = length;
                playing = false;
                Raise(loopPointReached);
            }
        }

        private void Raise(EventHandler handler)
        {
            try
            {
                handler?.Invoke(this);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
