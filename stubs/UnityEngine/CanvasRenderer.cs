// Stand-in for Unity's engine (UnityEngine): CanvasRenderer, keeps the mesh, tint, alpha and materials a UI graphic hands it (nothing is drawn).
using System;

namespace UnityEngine
{
    public sealed class CanvasRenderer : Component
    {
        private Color m_Color = Color.white;
        [NonSerialized] private Mesh m_Mesh;
        [NonSerialized] private Material[] m_Materials = new Material[1];
        [NonSerialized] private Texture m_Texture;

        public void SetColor(Color color) { m_Color = color; }

        public Color GetColor() { return m_Color; }

        public void SetAlpha(float alpha) { m_Color.a = alpha; }

        // The renderer keeps its own copy of the mesh data, as Unity's does.
        public void SetMesh(Mesh mesh)
        {
            if (mesh == null)
            {
                m_Mesh = null;
                return;
            }
            Mesh copy = new Mesh();
            copy.name = mesh.name;
            copy.vertices = mesh.vertices;
            copy.normals = mesh.normals;
            copy.uv = mesh.uv;
            copy.uv2 = mesh.uv2;
            copy.colors32 = mesh.colors32;
            copy.triangles = mesh.triangles;
            copy.bounds = mesh.bounds;
            m_Mesh = copy;
        }

        public void Clear()
        {
            m_Mesh = null;
            m_Materials = new Material[1];
            m_Texture = null;
        }

        public int materialCount
        {
            get { return m_Materials == null ? 0 : m_Materials.Length; }
            set
            {
                Material[] resized = new Material[Math.Max(0, value)];
                if (m_Materials != null) Array.Copy(m_Materials, resized, Math.Min(m_Materials.Length, resized.Length));
                m_Materials = resized;
            }
        }

        public void SetMaterial(Material material, int index)
        {
            if (m_Materials == null || index >= m_Materials.Length) materialCount = index + 1;
            m_Materials[index] = material;
        }

        public void SetMaterial(Material material, Texture texture)
        {
            SetMaterial(material, 0);
            m_Texture = texture;
        }

        public Material GetMaterial() { return GetMaterial(0); }

        public Material GetMaterial(int index)
        {
            return m_Materials != null && index >= 0 && index < m_Materials.Length ? m_Materials[index] : null;
        }

        public void SetTexture(Texture texture) { m_Texture = texture; }
    }
}
