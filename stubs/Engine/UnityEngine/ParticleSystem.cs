// Stand-in for UnityEngine.ParticleSystem (the engine is not available here): particles really exist
// and nothing is drawn. While playing, emission adds particles over frame time; they move at their start
// speed, age, and die at the end of their lifetime. The modules write through to the system.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public sealed class ParticleSystem : Component
    {
        /// <summary>A value of a module (only constants here).</summary>
        [Serializable]
        public struct MinMaxCurve
        {
            [SerializeField] private float m_Constant;

            public MinMaxCurve(float constant)
            {
                m_Constant = constant;
            }

            public float constant
            {
                get => m_Constant;
                set => m_Constant = value;
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        /// <summary>A colour of a module (only a single colour here).</summary>
        [Serializable]
        public struct MinMaxGradient
        {
            [SerializeField] private Color m_Color;

            public MinMaxGradient(Color color)
            {
                m_Color = color;
            }

            public Color color
            {
                get => m_Color;
                set => m_Color = value;
            }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public struct Particle
        {
            public Vector3 position { get; set; }

            public Vector3 velocity { get; set; }

            public float startLifetime { get; set; }

            public float remainingLifetime { get; set; }

            public float startSize { get; set; }

            public Color32 startColor { get; set; }

            /// <summary>
            /// This gives startSize unchanged, as GetCurrentColor gives startColor, because the
            /// stub has no size or colour over lifetime modules; the engine's versions apply those
            /// modules.
            /// </summary>
            public float GetCurrentSize(ParticleSystem system) => startSize;

            public Color32 GetCurrentColor(ParticleSystem system) => startColor;
        }

        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            /// <summary>Seconds of one cycle of emission.</summary>
            public float duration
            {
                get => system.m_Duration;
                set => system.m_Duration = Math.Max(0.05f, value);
            }

            public bool loop
            {
                get => system.m_Loop;
                set => system.m_Loop = value;
            }

            public MinMaxCurve startLifetime
            {
                get => system.m_StartLifetime;
                set => system.m_StartLifetime = value;
            }

            public MinMaxCurve startSpeed
            {
                get => system.m_StartSpeed;
                set => system.m_StartSpeed = value;
            }

            public MinMaxCurve startSize
            {
                get => system.m_StartSize;
                set => system.m_StartSize = value;
            }

            public MinMaxGradient startColor
            {
                get => system.m_StartColor;
                set => system.m_StartColor = value;
            }

            public float simulationSpeed
            {
                get => system.m_SimulationSpeed;
                set => system.m_SimulationSpeed = value;
            }

            public bool useUnscaledTime
            {
                get => system.m_UseUnscaledTime;
                set => system.m_UseUnscaledTime = value;
            }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool enabled
            {
                get => system.m_EmissionEnabled;
                set => system.m_EmissionEnabled = value;
            }

            /// <summary>Particles emitted per second.</summary>
            public MinMaxCurve rateOverTime
            {
                get => system.m_RateOverTime;
                set => system.m_RateOverTime = value;
            }
        }

        /// <summary>Longest step of the simulation, so that particles emitted in one step age apart.</summary>
        private const float MaxStep = 1f / 30f;

        [SerializeField] private float m_Duration = 5f;
        [SerializeField] private bool m_Loop = true;
        [SerializeField] private MinMaxCurve m_StartLifetime = 5f;
        [SerializeField] private MinMaxCurve m_StartSpeed = 5f;
        [SerializeField] private MinMaxCurve m_StartSize = 1f;
        [SerializeField] private MinMaxGradient m_StartColor = Color.white;
        [SerializeField] private float m_SimulationSpeed = 1f;
        [SerializeField] private bool m_UseUnscaledTime;
        [SerializeField] private int m_MaxParticles = 1000;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private bool m_EmissionEnabled = true;
        [SerializeField] private MinMaxCurve m_RateOverTime = 10f;
        [SerializeField] private bool m_UseAutoRandomSeed = true;
        [SerializeField] private uint m_RandomSeed;
        private readonly List<Particle> particles = new List<Particle>();
        private System.Random random = new System.Random();
        private bool playing;
        private bool paused;
        private bool emitting;
        private float emitDebt;

        private ParticleSystem()
        {
            Host.FramePlayers.Add(this);
        }

        public MainModule main => new MainModule(this);

        public EmissionModule emission => new EmissionModule(this);

        /// <summary>When false, every restart replays the same particles (from the system's seed).</summary>
        public bool useAutoRandomSeed
        {
            get => m_UseAutoRandomSeed;
            set => m_UseAutoRandomSeed = value;
        }

        public bool isPlaying => playing && !paused;

        public bool isPaused => paused;

        public bool isStopped => !playing && !paused;

        /// <summary>Seconds into the current cycle.</summary>
        public float time { get; set; }

        public int particleCount => particles.Count;

        /// <summary>Copies the living particles into the array, as many as fit; tells how many.</summary>
        public int GetParticles(Particle[] particles)
        {
            int count = Math.Min(particles.Length, this.particles.Count);
            this.particles.CopyTo(0, particles, 0, count);
            return count;
        }

        public void Play() => Play(true);

        /// <summary>Starts emitting from time 0 when stopped; resumes when paused.</summary>
        public void Play(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                system.PlaySelf();
            }
        }

        public void Pause() => Pause(true);

        public void Pause(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                if (system.playing)
                {
                    system.paused = true;
                }
            }
        }

        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);

        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);

        /// <summary>Stops emitting; the living particles die out, or are removed at once with StopEmittingAndClear.</summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                system.emitting = false;
                system.paused = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear || system.particles.Count == 0)
                {
                    system.particles.Clear();
                    system.playing = false;
                    system.time = 0f;
                }
            }
        }

        public void Clear() => Clear(true);

        /// <summary>Removes every particle; the state of play stays.</summary>
        public void Clear(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                system.particles.Clear();
            }
        }

        /// <summary>Advances the systems by t seconds (from the start when restart), then pauses them.</summary>
        public void Simulate(float t, bool withChildren = true, bool restart = true, bool fixedTimeStep = true)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                if (restart)
                {
                    system.particles.Clear();
                    system.playing = false;
                    system.paused = false;
                }
                system.PlaySelf();
                // The fixedTimeStep argument is ignored: the time is always split into steps of at
                // most MaxStep, where the engine steps by Time.fixedDeltaTime when that argument
                // is true.
                system.Step(t);
                system.paused = system.playing;
            }
        }

        private IEnumerable<ParticleSystem> Systems(bool withChildren)
            => withChildren ? gameObject.GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        private void PlaySelf()
        {
            if (paused)
            {
                paused = false;
                return;
            }
            if (playing && emitting)
            {
                return;
            }
            if (!playing)
            {
                // Particles come from System.Random, so a fixed seed replays the same particles on
                // each restart here, but not the particles the engine's own generator would make
                // from that seed.
                random = m_UseAutoRandomSeed ? new System.Random() : new System.Random((int)m_RandomSeed);
            }
            time = 0f;
            emitDebt = 0f;
            playing = true;
            emitting = true;
        }

        /// <summary>Ages, moves and removes particles and emits new ones over dt seconds of the system's time.</summary>
        private void Step(float dt)
        {
            while (dt > 0f && playing)
            {
                float step = Math.Min(dt, MaxStep);
                dt -= step;
                for (int i = particles.Count - 1; i >= 0; i--)
                {
                    Particle p = particles[i];
                    p.remainingLifetime -= step;
                    if (p.remainingLifetime <= 0f)
                    {
                        particles.RemoveAt(i);
                        continue;
                    }
                    p.position += p.velocity * step;
                    particles[i] = p;
                }
                if (emitting)
                {
                    float emitTime = m_Loop ? step : Math.Max(0f, Math.Min(step, m_Duration - time));
                    emitDebt += m_EmissionEnabled ? m_RateOverTime.constant * emitTime : 0f;
                    while (emitDebt >= 1f)
                    {
                        emitDebt -= 1f;
                        Emit();
                    }
                    time += step;
                    if (time >= m_Duration)
                    {
                        if (m_Loop)
                        {
                            time %= m_Duration;
                        }
                        else
                        {
                            time = m_Duration;
                            emitting = false;
                        }
                    }
                }
                if (!emitting && particles.Count == 0)
                {
                    playing = false;
                }
            }
        }

        private void Emit()
        {
            if (particles.Count >= m_MaxParticles)
            {
                return;
            }
            // A direction evenly spread over the sphere.
            double z = random.NextDouble() * 2 - 1;
            double angle = random.NextDouble() * 2 * Math.PI;
            double r = Math.Sqrt(1 - z * z);
            var direction = new Vector3((float)(r * Math.Cos(angle)), (float)(r * Math.Sin(angle)), (float)z);
            // The stub has no shape module, so every particle starts at the system's local origin
            // and flies in a random direction over the whole sphere, where the engine sets start
            // points and directions from its shape module.
            particles.Add(new Particle
            {
                position = Vector3.zero,
                velocity = direction * m_StartSpeed.constant,
                startLifetime = m_StartLifetime.constant,
                remainingLifetime = m_StartLifetime.constant,
                startSize = m_StartSize.constant,
                startColor = m_StartColor.color
            });
        }

        /// <summary>Plays on activation when playOnAwake.</summary>
        internal override void OnEngineEnable()
        {
            if (m_PlayOnAwake && isStopped)
            {
                PlaySelf();
            }
        }

        /// <summary>Stops and clears on deactivation.</summary>
        internal override void OnEngineDisable()
        {
            particles.Clear();
            playing = false;
            paused = false;
            emitting = false;
        }

        /// <summary>One frame: simulates a playing system.</summary>
        internal override void AdvanceFrame()
        {
            if (gameObject.activeInHierarchy && isPlaying)
            {
                Step((m_UseUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime) * m_SimulationSpeed);
            }
        }
    }
}
