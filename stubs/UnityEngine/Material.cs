// Stand-in for Unity's engine (UnityEngine): Material, a shader with named properties kept in dictionaries.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        [SerializeField] private Shader m_Shader;
        private Properties m_Properties;
        private int m_PropertiesOwner;

        private class Properties
        {
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, Color> colors = new Dictionary<string, Color>();
            public Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
            public Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
            public Dictionary<string, Vector2> textureOffsets = new Dictionary<string, Vector2>();
            public Dictionary<string, Vector2> textureScales = new Dictionary<string, Vector2>();

            public Properties Copy()
            {
                Properties p = new Properties();
                p.floats = new Dictionary<string, float>(floats);
                p.colors = new Dictionary<string, Color>(colors);
                p.vectors = new Dictionary<string, Vector4>(vectors);
                p.textures = new Dictionary<string, Texture>(textures);
                p.textureOffsets = new Dictionary<string, Vector2>(textureOffsets);
                p.textureScales = new Dictionary<string, Vector2>(textureScales);
                return p;
            }
        }

        // A copy made by Instantiate starts with the same values and then keeps its own.
        private Properties Props
        {
            get
            {
                if (m_Properties == null) m_Properties = new Properties();
                else if (m_PropertiesOwner != GetInstanceID()) m_Properties = m_Properties.Copy();
                m_PropertiesOwner = GetInstanceID();
                return m_Properties;
            }
        }

        // Unity's shaders carry a main colour (white) and a main texture.
        public Material(Shader shader)
        {
            m_Shader = shader;
            Props.colors["_Color"] = Color.white;
            Props.textures["_MainTex"] = null;
        }

        public Material(Material source)
        {
            if (source == null) return;
            name = source.name;
            CopyPropertiesFromMaterial(source);
            m_Shader = source.m_Shader;
        }

        public Shader shader { get { return m_Shader; } set { m_Shader = value; } }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            m_Properties = mat.Props.Copy();
            m_PropertiesOwner = GetInstanceID();
        }

        /// <summary>
        /// In this stub a name counts only once a value has been stored under it, and texture
        /// offsets and scales are not checked. Unity answers from the properties its shader
        /// declares.
        /// </summary>
        public bool HasProperty(string name)
        {
            return Props.floats.ContainsKey(name) || Props.colors.ContainsKey(name) || Props.vectors.ContainsKey(name) || Props.textures.ContainsKey(name);
        }

        public bool HasProperty(int nameID) { return HasProperty(Shader.PropertyName(nameID)); }

        public void SetFloat(string name, float value) { Props.floats[name] = value; }
        public void SetFloat(int nameID, float value) { SetFloat(Shader.PropertyName(nameID), value); }
        public float GetFloat(string name)
        {
            float value;
            return Props.floats.TryGetValue(name, out value) ? value : 0f;
        }
        public float GetFloat(int nameID) { return GetFloat(Shader.PropertyName(nameID)); }

        public void SetColor(string name, Color value) { Props.colors[name] = value; }
        public void SetColor(int nameID, Color value) { SetColor(Shader.PropertyName(nameID), value); }
        public Color GetColor(string name)
        {
            Color value;
            if (Props.colors.TryGetValue(name, out value)) return value;
            Vector4 v;
            if (Props.vectors.TryGetValue(name, out v)) return v;
            return new Color(0f, 0f, 0f, 0f);
        }
        public Color GetColor(int nameID) { return GetColor(Shader.PropertyName(nameID)); }

        public void SetVector(string name, Vector4 value) { Props.vectors[name] = value; }
        public void SetVector(int nameID, Vector4 value) { SetVector(Shader.PropertyName(nameID), value); }
        public Vector4 GetVector(string name)
        {
            Vector4 value;
            if (Props.vectors.TryGetValue(name, out value)) return value;
            Color c;
            if (Props.colors.TryGetValue(name, out c)) return c;
            return Vector4.zero;
        }
        public Vector4 GetVector(int nameID) { return GetVector(Shader.PropertyName(nameID)); }

        public void SetTexture(string name, Texture value) { Props.textures[name] = value; }
        public void SetTexture(int nameID, Texture value) { SetTexture(Shader.PropertyName(nameID), value); }
        public Texture GetTexture(string name)
        {
            Texture value;
            return Props.textures.TryGetValue(name, out value) ? value : null;
        }
        public Texture GetTexture(int nameID) { return GetTexture(Shader.PropertyName(nameID)); }

        public void SetTextureOffset(string name, Vector2 value) { Props.textureOffsets[name] = value; }

        public void SetTextureScale(string name, Vector2 value) { Props.textureScales[name] = value; }
    }
}
