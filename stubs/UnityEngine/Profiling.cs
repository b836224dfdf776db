// Stand-in for Unity's engine (UnityEngine.Profiling, UnityEngine.Assertions): the memory size of an asset, and the assertion namespace.
namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static int GetRuntimeMemorySize(Object o)
        {
            Texture t = o as Texture;
            if (t != null) return t.width * t.height * 4;
            AudioClip clip = o as AudioClip;
            if (clip != null) return clip.samples * clip.channels * 4;
            TextAsset text = o as TextAsset;
            if (text != null) return text.bytes.Length;
            return 0;
        }
    }
}

namespace UnityEngine.Assertions
{
}
