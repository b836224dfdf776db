// Stand-in for Unity's engine (UnityEngine): AudioLowPassFilter, keeps its cutoff settings (no audio is filtered).
namespace UnityEngine
{
    public sealed class AudioLowPassFilter : Behaviour
    {
        [SerializeField] private float m_CutoffFrequency = 5000f;

        public float cutoffFrequency { get { return m_CutoffFrequency; } set { m_CutoffFrequency = Mathf.Clamp(value, 10f, 22000f); } }
    }
}
