// Stand-in for Unity's engine (UnityEngine): AudioSource, plays nothing but keeps its settings; it is playing from Play until the clip's length has run in unscaled engine time (or until Stop when looping).
using System;
using UnityEngine.Audio;

namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private float m_Pitch = 1f;
        [SerializeField] private bool m_Loop;
        [SerializeField] private bool m_Mute;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private AudioMixerGroup m_OutputAudioMixerGroup;

        [NonSerialized] private bool m_Playing;
        [NonSerialized] private bool m_Paused;
        [NonSerialized] private float m_StartTime;
        [NonSerialized] private float m_PausedAt;
        [NonSerialized] private float m_OneShotEnd = float.NegativeInfinity;

        private static float Now { get { return Time.unscaledTime; } }

        public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public float pitch { get { return m_Pitch; } set { m_Pitch = Mathf.Clamp(value, -3f, 3f); } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public bool mute { get { return m_Mute; } set { m_Mute = value; } }
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        public AudioMixerGroup outputAudioMixerGroup { get { return m_OutputAudioMixerGroup; } set { m_OutputAudioMixerGroup = value; } }

        private float ClipLength { get { return m_Clip != null ? m_Clip.length : 0f; } }

        /// <summary>
        /// A negative pitch advances the play position at the rate of its absolute value, where
        /// Unity plays the clip backwards; for example, pitch -2 here counts the clip forward twice
        /// as fast.
        /// </summary>
        private float Speed { get { return Mathf.Abs(m_Pitch) > 0f ? Mathf.Abs(m_Pitch) : 0f; } }

        // Seconds of the clip played since Play (negative while a PlayDelayed delay runs).
        private float Played { get { return ((m_Paused ? m_PausedAt : Now) - m_StartTime) * Speed; } }

        private bool MainPlaying
        {
            get
            {
                if (!m_Playing || m_Clip == null) return false;
                if (m_Loop) return ClipLength > 0f;
                return Played < ClipLength;
            }
        }

        public bool isPlaying
        {
            get
            {
                if (m_Paused) return false;
                return MainPlaying || Now < m_OneShotEnd;
            }
        }

        public float time
        {
            get
            {
                if (!m_Playing || m_Clip == null) return 0f;
                float played = Mathf.Max(0f, Played);
                float length = ClipLength;
                if (length <= 0f) return 0f;
                return m_Loop ? Mathf.Repeat(played, length) : Mathf.Min(played, length);
            }
            set
            {
                float speed = Speed > 0f ? Speed : 1f;
                m_StartTime = (m_Paused ? m_PausedAt : Now) - Mathf.Max(0f, value) / speed;
            }
        }

        public int timeSamples
        {
            get { return m_Clip != null ? (int)(time * m_Clip.frequency) : 0; }
            set { if (m_Clip != null) time = (float)value / m_Clip.frequency; }
        }

        public void Play()
        {
            PlayDelayed(0f);
        }

        public void PlayDelayed(float delay)
        {
            m_Playing = true;
            m_Paused = false;
            m_StartTime = Now + Mathf.Max(0f, delay);
        }

        public void PlayOneShot(AudioClip clip)
        {
            PlayOneShot(clip, 1f);
        }

        /// <summary>
        /// volumeScale is ignored in this stub, which keeps only the time the one-shot ends, unlike
        /// Unity, which plays the clip at that scale of the source's volume.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            float speed = Speed > 0f ? Speed : 1f;
            float end = Now + clip.length / speed;
            if (end > m_OneShotEnd) m_OneShotEnd = end;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
            m_OneShotEnd = float.NegativeInfinity;
        }

        public void Pause()
        {
            if (m_Paused || !m_Playing) return;
            m_Paused = true;
            m_PausedAt = Now;
        }
    }
}
