// Stand-in for Unity's engine (UnityEngine): AudioClip, a named clip with its length and sample layout (a blank placeholder has no samples).
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        [SerializeField] private int m_Samples;
        [SerializeField] private int m_Channels = 1;
        [SerializeField] private int m_Frequency = 44100;

        internal AudioClip() { }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.m_Samples = System.Math.Max(0, lengthSamples);
            clip.m_Channels = System.Math.Max(1, channels);
            clip.m_Frequency = System.Math.Max(1, frequency);
            return clip;
        }

        public float length { get { return m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f; } }
        public int samples { get { return m_Samples; } }
        public int channels { get { return m_Channels; } }
        public int frequency { get { return m_Frequency; } }
    }
}
