/*
 * Mirrors a UI Graphic's mesh horizontally, vertically or both about the centre of its
 * RectTransform. As an IMeshModifier it is called when the graphic rebuilds its mesh. The property
 * setters and OnValidate mark the vertices dirty, so any change triggers that rebuild.
 */
using System.Collections.Generic;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(Graphic))]
    [DisallowMultipleComponent]
    [AddComponentMenu("UI/Flippable")]
    public class uGUIFlippable : MonoBehaviour, IMeshModifier
    {
        [SerializeField] private bool m_Horizontal = false;
        [SerializeField] private bool m_Veritical = false;

        public bool horizontal
        {
            get { return m_Horizontal; }
            set
            {
                m_Horizontal = value;
                GetComponent<Graphic>().SetVerticesDirty();
            }
        }

        public bool vertical
        {
            get { return m_Veritical; }
            set
            {
                m_Veritical = value;
                GetComponent<Graphic>().SetVerticesDirty();
            }
        }

        protected void OnValidate()
        {
            GetComponent<Graphic>().SetVerticesDirty();
        }

        public void ModifyVertices(List<UIVertex> verts)
        {
            RectTransform rt = transform as RectTransform;

            for (int i = 0, count = verts.Count; i < count; i++)
            {
                UIVertex vertex = verts[i];

                // mirror the vertex around the center of the rect on each flipped axis
                float x = m_Horizontal ? vertex.position.x + (rt.rect.center.x - vertex.position.x) * 2 : vertex.position.x;
                // Each flipped coordinate becomes 2c − x, a reflection about the centre c: with
                // the centre at 10, an x of 30 moves to −10, and the same holds for y.
                float y = m_Veritical ? vertex.position.y + (rt.rect.center.y - vertex.position.y) * 2 : vertex.position.y;

                vertex.position = new Vector3(x, y, vertex.position.z);
                verts[i] = vertex;
            }
        }

        public void ModifyMesh(Mesh mesh)
        {
        }

        public void ModifyMesh(VertexHelper verts)
        {
            List<UIVertex> vertexList = new List<UIVertex>();
            // The stream is a flat triangle list of three vertices per triangle, so after clearing
            // it is added back with AddUIVertexTriangleStream.
            verts.GetUIVertexStream(vertexList);

            ModifyVertices(vertexList);

            verts.Clear();
            verts.AddUIVertexTriangleStream(vertexList);
        }
    }
}
