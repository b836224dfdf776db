// Stand-in for Unity's engine (UnityEngine): Shader, found by name (one shared instance per name) with stable property ids.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> s_PropertyIds = new Dictionary<string, int>();
        private static readonly List<string> s_PropertyNames = new List<string>();

        private Shader() { }

        public static Shader Find(string name)
        {
            if (name == null) return null;
            lock (s_Shaders)
            {
                Shader shader;
                // Any name gives a shader here, created on first request and shared after that,
                // unlike Unity, where Shader.Find returns null when no shader has that name.
                if (!s_Shaders.TryGetValue(name, out shader) || shader == null)
                {
                    shader = new Shader();
                    shader.name = name;
                    s_Shaders[name] = shader;
                }
                return shader;
            }
        }

        public static int PropertyToID(string name)
        {
            lock (s_PropertyIds)
            {
                int id;
                if (!s_PropertyIds.TryGetValue(name, out id))
                {
                    id = s_PropertyNames.Count;
                    s_PropertyNames.Add(name);
                    s_PropertyIds[name] = id;
                }
                return id;
            }
        }

        internal static string PropertyName(int id)
        {
            lock (s_PropertyIds)
            {
                return id >= 0 && id < s_PropertyNames.Count ? s_PropertyNames[id] : id.ToString();
            }
        }
    }
}
