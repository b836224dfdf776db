// Stand-in for Unity's engine (UnityEngine): ParticleSystem and ParticleSystemRenderer; play state and emitted particles follow engine time (each burst lives startLifetime seconds), nothing is simulated or drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }

    public sealed class ParticleSystem : Component
    {
        public struct VelocityOverLifetimeModule
        {
            private readonly ParticleSystem m_ParticleSystem;

            internal VelocityOverLifetimeModule(ParticleSystem particleSystem) { m_ParticleSystem = particleSystem; }

            public float speedModifierMultiplier
            {
                get { return m_ParticleSystem.m_SpeedModifierMultiplier; }
                set { m_ParticleSystem.m_SpeedModifierMultiplier = value; }
            }
        }

        private struct Burst
        {
            public float deathTime;
            public int count;
        }

        [SerializeField] private float m_Duration = 5f;
        [SerializeField] private bool m_Loop = true;
        [SerializeField] private float m_StartDelay;
        [SerializeField] private float m_StartLifetime = 5f;
        [SerializeField] private Color m_StartColor = Color.white;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private bool m_EmissionEnabled = true;
        [SerializeField] private float m_SpeedModifierMultiplier = 1f;

        [NonSerialized] private bool m_Playing;
        [NonSerialized] private bool m_Paused;
        [NonSerialized] private float m_PlayStart;
        [NonSerialized] private float m_PausedAt;
        [NonSerialized] private List<Burst> m_Bursts;

        private static float Now { get { return Time.time; } }

        public float duration { get { return m_Duration; } set { m_Duration = value; } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public float startDelay { get { return m_StartDelay; } set { m_StartDelay = value; } }
        public Color startColor { get { return m_StartColor; } set { m_StartColor = value; } }
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        /// <summary>
        /// This flag is only stored, and nothing here reads it; in Unity, turning emission off
        /// stops new particles from being spawned.
        /// </summary>
        public bool enableEmission { get { return m_EmissionEnabled; } set { m_EmissionEnabled = value; } }

        public VelocityOverLifetimeModule velocityOverLifetime { get { return new VelocityOverLifetimeModule(this); } }

        private List<Burst> bursts
        {
            get
            {
                if (m_Bursts == null) m_Bursts = new List<Burst>();
                return m_Bursts;
            }
        }

        private float Elapsed
        {
            get { return (m_Paused ? m_PausedAt : Now) - m_PlayStart; }
        }

        // Playing ends by itself when a non-looping system has run its delay and duration.
        private bool Emitting
        {
            get
            {
                if (!m_Playing) return false;
                if (!m_Loop && Elapsed >= m_StartDelay + m_Duration) return false;
                return true;
            }
        }

        /// <summary>
        /// Only bursts from Emit are counted. A playing system adds no particles by itself, unlike
        /// Unity, where emission spawns them while it plays.
        /// </summary>
        public int particleCount
        {
            get
            {
                float now = m_Paused ? m_PausedAt : Now;
                int count = 0;
                List<Burst> list = bursts;
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    if (list[i].deathTime <= now) list.RemoveAt(i);
                    else count += list[i].count;
                }
                return count;
            }
        }

        public bool isPlaying { get { return Emitting && !m_Paused; } }

        public bool isPaused { get { return m_Paused; } }

        public float time
        {
            get
            {
                if (!m_Playing && !m_Paused) return 0f;
                float t = Mathf.Max(0f, Elapsed - m_StartDelay);
                return m_Loop ? Mathf.Repeat(t, m_Duration) : Mathf.Min(t, m_Duration);
            }
            set
            {
                float reference = m_Paused ? m_PausedAt : Now;
                m_PlayStart = reference - m_StartDelay - value;
            }
        }

        private List<ParticleSystem> Systems(bool withChildren)
        {
            List<ParticleSystem> list = new List<ParticleSystem>();
            if (withChildren) list.AddRange(GetComponentsInChildren<ParticleSystem>(true));
            if (!list.Contains(this)) list.Insert(0, this);
            return list;
        }

        public void Play() { Play(true); }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren)) ps.PlaySelf();
        }

        private void PlaySelf()
        {
            if (m_Paused)
            {
                m_PlayStart += Now - m_PausedAt;
                m_Paused = false;
                m_Playing = true;
                return;
            }
            if (Emitting) return;
            m_Playing = true;
            m_PlayStart = Now;
        }

        public void Pause() { Pause(true); }

        public void Pause(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (ps.m_Paused) continue;
                ps.m_PausedAt = Now;
                ps.m_Paused = true;
            }
        }

        public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }

        public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.m_Playing = false;
                ps.m_Paused = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) ps.bursts.Clear();
            }
        }

        public void Clear() { Clear(true); }

        public void Clear(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren)) ps.bursts.Clear();
        }

        public void Emit(int count)
        {
            if (count <= 0) return;
            Burst burst = new Burst();
            burst.deathTime = (m_Paused ? m_PausedAt : Now) + m_StartLifetime;
            burst.count = count;
            bursts.Add(burst);
        }

        public void Simulate(float t) { Simulate(t, true, true); }

        public void Simulate(float t, bool withChildren) { Simulate(t, withChildren, true); }

        // Moves the system to t seconds into its run (from the start when restart) and leaves it paused, as Unity does.
        public void Simulate(float t, bool withChildren, bool restart)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                float now = Now;
                float elapsed = restart ? 0f : (ps.m_Playing || ps.m_Paused ? ps.Elapsed : 0f);
                ps.m_Playing = true;
                ps.m_Paused = true;
                ps.m_PausedAt = now;
                ps.m_PlayStart = now - (elapsed + t);
            }
        }

        public bool IsAlive() { return IsAlive(true); }

        public bool IsAlive(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (ps.Emitting || ps.particleCount > 0) return true;
            }
            return false;
        }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
    }
}
