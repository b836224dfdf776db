// Stand-in for Unity's engine (UnityEngine.UI): VertexHelper and IMeshModifier, the vertex and index lists a UI graphic builds its mesh from.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public interface IMeshModifier
    {
        [Obsolete("use IMeshModifier.ModifyMesh (VertexHelper verts) instead", false)]
        void ModifyMesh(Mesh mesh);

        void ModifyMesh(VertexHelper verts);
    }

    public class VertexHelper : IDisposable
    {
        private List<Vector3> m_Positions = new List<Vector3>();
        private List<Color32> m_Colors = new List<Color32>();
        private List<Vector4> m_Uv0S = new List<Vector4>();
        private List<Vector4> m_Uv1S = new List<Vector4>();
        private List<Vector4> m_Uv2S = new List<Vector4>();
        private List<Vector4> m_Uv3S = new List<Vector4>();
        private List<Vector3> m_Normals = new List<Vector3>();
        private List<Vector4> m_Tangents = new List<Vector4>();
        private List<int> m_Indices = new List<int>();

        public VertexHelper() { }

        public VertexHelper(Mesh m)
        {
            m_Positions.AddRange(m.vertices);
            Color32[] colors = m.colors32;
            Vector2[] uv = m.uv;
            Vector2[] uv2 = m.uv2;
            // Mesh normals, tangents and the third and fourth UV channels are not read: each
            // vertex takes simpleVert's normal and tangent and zero UVs there. Short colour or UV
            // arrays are padded. Unity copies every channel from the mesh as it is.
            for (int i = 0; i < m_Positions.Count; i++)
            {
                m_Colors.Add(i < colors.Length ? colors[i] : new Color32(255, 255, 255, 255));
                m_Uv0S.Add(i < uv.Length ? (Vector4)uv[i] : Vector4.zero);
                m_Uv1S.Add(i < uv2.Length ? (Vector4)uv2[i] : Vector4.zero);
                m_Uv2S.Add(Vector4.zero);
                m_Uv3S.Add(Vector4.zero);
                m_Normals.Add(UIVertex.simpleVert.normal);
                m_Tangents.Add(UIVertex.simpleVert.tangent);
            }
            m_Indices.AddRange(m.triangles);
        }

        public void Clear()
        {
            m_Positions.Clear();
            m_Colors.Clear();
            m_Uv0S.Clear();
            m_Uv1S.Clear();
            m_Uv2S.Clear();
            m_Uv3S.Clear();
            m_Normals.Clear();
            m_Tangents.Clear();
            m_Indices.Clear();
        }

        public int currentVertCount { get { return m_Positions.Count; } }

        public void PopulateUIVertex(ref UIVertex vertex, int i)
        {
            vertex.position = m_Positions[i];
            vertex.color = m_Colors[i];
            vertex.uv0 = m_Uv0S[i];
            vertex.uv1 = m_Uv1S[i];
            vertex.uv2 = m_Uv2S[i];
            vertex.uv3 = m_Uv3S[i];
            vertex.normal = m_Normals[i];
            vertex.tangent = m_Tangents[i];
        }

        public void FillMesh(Mesh mesh)
        {
            mesh.Clear();
            if (m_Positions.Count >= 65000) throw new ArgumentException("Mesh can not have more than 65000 vertices");
            mesh.vertices = m_Positions.ToArray();
            mesh.colors32 = m_Colors.ToArray();
            // Only x and y of the first two UV channels reach the mesh, and the third and fourth
            // channels and the tangents are never written. Unity sets all four UV channels as
            // Vector4, and the tangents as well.
            Vector2[] uv = new Vector2[m_Uv0S.Count];
            Vector2[] uv2 = new Vector2[m_Uv1S.Count];
            for (int i = 0; i < uv.Length; i++) uv[i] = m_Uv0S[i];
            for (int i = 0; i < uv2.Length; i++) uv2[i] = m_Uv1S[i];
            mesh.uv = uv;
            mesh.uv2 = uv2;
            mesh.normals = m_Normals.ToArray();
            mesh.triangles = m_Indices.ToArray();
            mesh.RecalculateBounds();
        }

        public void Dispose()
        {
            Clear();
        }

        public void AddVert(Vector3 position, Color32 color, Vector4 uv0, Vector4 uv1, Vector4 uv2, Vector4 uv3, Vector3 normal, Vector4 tangent)
        {
            m_Positions.Add(position);
            m_Colors.Add(color);
            m_Uv0S.Add(uv0);
            m_Uv1S.Add(uv1);
            m_Uv2S.Add(uv2);
            m_Uv3S.Add(uv3);
            m_Normals.Add(normal);
            m_Tangents.Add(tangent);
        }

        public void AddVert(Vector3 position, Color32 color, Vector4 uv0, Vector4 uv1, Vector3 normal, Vector4 tangent)
        {
            AddVert(position, color, uv0, uv1, Vector4.zero, Vector4.zero, normal, tangent);
        }

        public void AddVert(Vector3 position, Color32 color, Vector4 uv0)
        {
            AddVert(position, color, uv0, Vector4.zero, UIVertex.simpleVert.normal, UIVertex.simpleVert.tangent);
        }

        public void AddVert(UIVertex v)
        {
            AddVert(v.position, v.color, v.uv0, v.uv1, v.uv2, v.uv3, v.normal, v.tangent);
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            m_Indices.Add(idx0);
            m_Indices.Add(idx1);
            m_Indices.Add(idx2);
        }

        // Every three vertices of the stream make one triangle.
        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            if (verts == null) return;
            int startIndex = currentVertCount;
            foreach (UIVertex v in verts) AddVert(v);
            for (int i = 0; i + 2 < verts.Count; i += 3) AddTriangle(startIndex + i, startIndex + i + 1, startIndex + i + 2);
        }

        // One vertex per triangle corner, in index order.
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            if (stream == null) return;
            stream.Clear();
            for (int i = 0; i < m_Indices.Count; i++)
            {
                UIVertex v = new UIVertex();
                PopulateUIVertex(ref v, m_Indices[i]);
                stream.Add(v);
            }
        }
    }
}
